/*
 * Singleton holding the dead line's position. Its local z is the reference position, and that z
 * rounded up gives the grid index.
 */
using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// ボウリングのデッドラインのクラス.
	/// ボール位置での基準となるライン.
	/// </summary>
	public class DeadLine : SingletonBaseBehaviour<DeadLine>
	{
		private int deadLineGridIndex;


		public override void OnAwake()
		{
			// The z is rounded up, so 3.2 gives 4 and -1.5 gives -1. The index is computed only
			// here, so a later move changes GetDeadLinePos but not the index.
			deadLineGridIndex = Mathf.CeilToInt(transform.localPosition.z); // グリッド番号はintなので丸める.
		}

		public override void OnStart()
		{
		}

		public override void OnUpdate()
		{
		}

		/// <summary>
		/// デッドラインの位置を取得.
		/// </summary>
		public float GetDeadLinePos()
		{
			return transform.localPosition.z;
		}

		/// <summary>
		/// デッドラインのグリッドインデックスを取得.
		/// </summary>
		public int GetDeadLineGridIndex()
		{
			return deadLineGridIndex;
		}

		/// <summary>
		/// 見た目を設定.
		/// </summary>
		public void SetVisible(bool enable)
		{
			gameObject.SetActive(enable);
		}
	}
}
