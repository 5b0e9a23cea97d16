using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// シーンに一つだけ置くコンポーネントの基底.
	/// Instance is set in Awake, before OnAwake runs, and cleared when that object is destroyed; it
	/// is null while no such object is alive. The object awoken last wins.
	/// </summary>
	public class SingletonBaseBehaviour<T> : BaseBehaviour where T : BaseBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				// A destroyed object compares equal to null; hand out a plain null then.
				if (instance == null)
				{
					return null;
				}
				return instance;
			}
		}

		protected override void Awake()
		{
			instance = this as T;
			base.Awake();
		}

		/// <summary>破棄時. 自分がInstanceなら外す.</summary>
		public override void OnDestroy()
		{
			if ((object)instance == (object)this)
			{
				instance = null;
			}
			base.OnDestroy();
		}
	}
}
