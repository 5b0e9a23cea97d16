using UnityEngine;

namespace QuavoNor
{
	/// <summary>
	/// ポップアップや結果画面の後ろに敷く暗幕. On/Off shows and hides this component's GameObject.
	/// </summary>
	public class Filter : BaseBehaviour
	{
		/// <summary>表示.</summary>
		public void On()
		{
			this.gameObject.SetActive(true);
		}

		/// <summary>非表示.</summary>
		public void Off()
		{
			this.gameObject.SetActive(false);
		}
	}
}
