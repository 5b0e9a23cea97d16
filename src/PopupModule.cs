/*
 * Holds the buttons, OK position object, localized text and animator assigned in the inspector,
 * which Popup reads after instantiating the prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuavoNor
{
	public class PopupModule : BaseBehaviour {

		/** アタッチメント用 */
		[SerializeField]		public Button BtnYes;
		[SerializeField]		public Button BtnNo;
		[SerializeField]		public Button BtnOk;
		[SerializeField]		public GameObject OkButtonPos;
		[SerializeField]		public LocalizeText  LocalizeText ;

		// ポップアップ呼び出し用アニメ
		[SerializeField]		public Animator BaseAnimator;
	}

}
