/*
 * Shows one dialog at a time from a prefab that Setup instantiates, using a static table that maps
 * each PopupType to its buttons, back-key permission, opening sound and message label. Setup must
 * run before Open, and SetButtonEvent only holds if called after Open, because Open clears every
 * button event as its last step. A press, whether a tap, TriggerButton or the back key in
 * OnUpdate, disables the buttons and runs the registered callback. It then starts the out
 * animation and records which button was pressed. GetResult reports Undef until OnRecieveStateExit
 * sees the Out state end, which hides the popup and clears closeWait and currentType.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using DG.Tweening;

namespace QuavoNor
{
	public class Popup : SingletonBaseBehaviour<Popup> , IAnimationStateReciever {

		/** インスペクタで割り当て用 */
		[SerializeField] GameObject			popupPrefab;

		public void Setup()
		{
			// Repeated calls return here, so the prefab is instantiated and the button listeners
			// are added only once per instance.
			if (isSetup == true)
			{
				return;
			}

			// 生成
			popupObject = GameObject.Instantiate(popupPrefab, this.gameObject.transform, false);
			module = popupObject.GetComponent<PopupModule>();

			
			// ダイアログの設定
			MessageObject message = MessageObject.Entity<MsgSystem>();

			// Rows are indexed by the PopupType value cast to int. The arguments are type, button
			// layout, back key allowed, error sound, message source and label. For example,
			// MenuNoCoin shows Yes and No, accepts the back key and plays the error sound on
			// opening.
			popupDataList[(int)PopupType.AdBonus] = 		new PopupData(PopupType.AdBonus,			ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupAdBonus);
			popupDataList[(int)PopupType.AdBonusFailed] = 	new PopupData(PopupType.AdBonusFailed,		ButtonPattern.OK,	true, true, message, 	MsgSystem.Label.PopupAdBonusFailed);
			popupDataList[(int)PopupType.BonusCoin] =		new PopupData(PopupType.BonusCoin,			ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupBonusCoin);
			popupDataList[(int)PopupType.LoginBonus] = 		new PopupData(PopupType.LoginBonus,			ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupLoginBonus);
			// The three Continue rows pass false for the back key, so isBackKey ignores the key
			// while any of them is showing and the player must tap a button.
			popupDataList[(int)PopupType.Continue] = 		new PopupData(PopupType.Continue,			ButtonPattern.YesNo,false, false, message, 	MsgSystem.Label.PopupContinue);
			popupDataList[(int)PopupType.ContinueNoAd] =	new PopupData(PopupType.Continue,			ButtonPattern.YesNo,false, false, message, 	MsgSystem.Label.PopupContinueNoAd);
			popupDataList[(int)PopupType.ContinueError] =	new PopupData(PopupType.Continue,			ButtonPattern.YesNo,false, false, message, 	MsgSystem.Label.PopupContinueError);
			popupDataList[(int)PopupType.MenuAdView] =	 	new PopupData(PopupType.MenuAdView,			ButtonPattern.YesNo,true, false, message, 	MsgSystem.Label.PopupMenuAdView);
			popupDataList[(int)PopupType.MenuNoCoin] =	 	new PopupData(PopupType.MenuNoCoin,			ButtonPattern.YesNo,true, true, message, 	MsgSystem.Label.PopupNoCoin);
			popupDataList[(int)PopupType.AdLoadError] =	 	new PopupData(PopupType.AdLoadError,		ButtonPattern.OK,	true, true, message, 	MsgSystem.Label.PopupMovieLoadError);
			popupDataList[(int)PopupType.QuitApp] =	 		new PopupData(PopupType.QuitApp,			ButtonPattern.YesNo,true, false, message, 	MsgSystem.Label.PopupQuitApp);
			popupDataList[(int)PopupType.RebootCheck] =	 	new PopupData(PopupType.RebootCheck,		ButtonPattern.YesNo,true, false, message, 	MsgSystem.Label.PopupRebootCheck);
			popupDataList[(int)PopupType.BuyComplete] =	 	new PopupData(PopupType.BuyComplete,		ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupBuyComplete);
			popupDataList[(int)PopupType.BuyRestore] =	 	new PopupData(PopupType.BuyRestore,			ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupBuyRestore);
			popupDataList[(int)PopupType.BuyNoRestore] =	new PopupData(PopupType.BuyNoRestore,		ButtonPattern.OK,	true, true, message, 	MsgSystem.Label.PopupBuyNoRestore);
			popupDataList[(int)PopupType.BuyError] =	 	new PopupData(PopupType.BuyError,			ButtonPattern.OK,	true, true, message, 	MsgSystem.Label.PopupBuyError);
			popupDataList[(int)PopupType.BuyCancel] =	 	new PopupData(PopupType.BuyCancel,			ButtonPattern.OK,	true, false, message, 	MsgSystem.Label.PopupBuyCancel);
			popupDataList[(int)PopupType.Review00] =	 	new PopupData(PopupType.Review00,			ButtonPattern.YesNo,true, false, message, 	MsgSystem.Label.PopupReview00);
			popupDataList[(int)PopupType.Review01] =	 	new PopupData(PopupType.Review01,			ButtonPattern.YesNo,true, false, message, 	MsgSystem.Label.PopupReview01);
			
			// Listeners are attached only here. TriggerButton reaches the same handlers through
			// onClick.Invoke, so taps and programmatic presses share one path.
			module.BtnYes.onClick.AddListener(OnYesButtonEvent);
			module.BtnNo.onClick.AddListener(OnNoButtonEvent);
			module.BtnOk.onClick.AddListener(OnOkButtonEvent);

			// Positions are captured from the prefab layout so Open can put each shown button back
			// in place every time. The OK position comes from the separate OkButtonPos object, not
			// from the OK button itself.
			btnYesPos = module.BtnYes.gameObject.transform.localPosition;
			btnNoPos = module.BtnNo.gameObject.transform.localPosition;
			btnOkPos = module.OkButtonPos.transform.localPosition;

			// 非アクティブ化して待機
			module.BaseAnimator.gameObject.SetActive(false);

			isSetup = true;
		}

		/// <summary>
		/// Every value except Undef is an index into popupDataList. Undef marks that no popup is
		/// open.
		/// </summary>
		public enum PopupType
		{
			Undef = -1,
			LoginBonus = 0,
            AdBonus,
			AdBonusFailed,
			BonusCoin,
			Continue,
			ContinueNoAd,
			ContinueError,
			MenuAdView,
            ReloadAdView,
            MenuNoCoin,
			AdLoadError,
			QuitApp,
			RebootCheck,
			BuyComplete,
			BuyRestore,
			BuyNoRestore,
			BuyError,
			BuyCancel,
			Review00,
			Review01,
		}

		/// <summary>
		/// Decides which buttons Open activates and which handlers accept a press.
		/// </summary>
		private enum ButtonPattern
		{
			YesNo = 0,	// YESNOボタンあり
			OK,			// OKボタンのみ
			None,		// ボタンなし
		}

		[System.Serializable]
		private class PopupData
		{
			public PopupData(PopupType type, ButtonPattern button, bool backKey, bool errorWindow, MessageObject message, Enum messageLabel)
			{
				Type = type;
				Button = button;
				BackKey = backKey;
				ErrorWindow = errorWindow;
				Message = message;
				MessageLabel = messageLabel;
			}

			// ポップアップのタイプ
			public PopupType Type;	
			// ポップアップのボタンの形
			public ButtonPattern Button;
			// バックキー対応かどうか
			public bool BackKey;
			// エラーウィンドウかどうか
			public bool ErrorWindow;
			// メッセージ用のファイルオブジェクト
			public MessageObject Message;
			// メッセージ用のファイルラベル
			public Enum MessageLabel;
		}

		/// <summary>
		/// Component on the instantiated prefab that holds the buttons, text and animator. It is
		/// null until Setup runs.
		/// </summary>
		private PopupModule			module;
		private GameObject			popupObject;										// アニメーションセットアップの起点となるオブジェクト
		/// <summary>
		/// Static, so all instances share it. It has one slot per PopupType value, and Undef's -1
		/// is never a valid index, so Open must not be given Undef.
		/// </summary>
		static private PopupData[] 	popupDataList = new PopupData[Enum.GetValues(typeof(PopupType)).Length];	// ダイアログの情報を保持しておくテーブル
		private bool				isSetup;											// 各アニメ情報初期化済みかどうか

		/**
		 * ボタンの種類ID
		 */
		public enum ButtonType
		{
			Undef	= -1,
			Yes,
			No,
			OK,
		}

		// 押されたボタンを記憶
		private ButtonType pushButton = ButtonType.Undef;

		// アニメーション状態：初期化
		private static readonly int ANIMSTATE_HIDE = 0;		
		// アニメーション状態：イン
		private static readonly int ANIMSTATE_IN = 1;		
		// アニメーション状態：アウト
		private static readonly int ANIMSTATE_OUT = 2;		

		// アウトアニメーション待機フラグ
		private bool closeWait					= false;

		// 現在のダイアログの種類
		private PopupType currentType			= PopupType.Undef;	

		// ボタンイベント
		private UnityEvent eventBtnPushYes		= new UnityEvent();
		/// <summary>
		/// Each event holds at most one callback, because SetButtonEvent removes existing listeners
		/// before adding. The handlers invoke them before calling Close.
		/// </summary>
		private UnityEvent eventBtnPushNo		= new UnityEvent();
		private UnityEvent eventBtnPushOK		= new UnityEvent();

		//  ボタンの座標
		private Vector3 btnYesPos;
		private Vector3 btnNoPos;
		private Vector3 btnOkPos;

		public override void OnAwake ()
		{
            closeWait = false;
        }
		
		public override void OnStart ()
		{

		}

		/** バックキーを押したときかどうか */
		private bool isBackKey()
		{
			// Undef means no popup is open. Checking it first also keeps popupDataList from being
			// indexed with -1.
			if (currentType == PopupType.Undef)
			{
				return false;
			}
			else
			{
				// Only rows built with the back-key flag go on to the key check itself.
				if (popupDataList[(int)currentType].BackKey == false)
				{
					return false;
				}

				return Keypad.IsTriggerBackButon();
			}
		}

		/// <summary>
		/// The back key is ignored while closeWait is set, so pressing it during the out animation
		/// cannot cause a second press.
		/// </summary>
		public override void OnUpdate()
		{
			// バックキーを押したかどうか
			if (isBackKey() == true)
			{
				// 消灯アニメーション中で操作不能でなければ…
				if (closeWait == false)
				{
					// The back key is routed through the No button on YesNo dialogs and the OK
					// button on OK-only ones; TriggerButton rejects the one the dialog lacks.
					TriggerButton(ButtonType.No);
					TriggerButton(ButtonType.OK);
				}

				return;
			}
		}

		/** ポップアップを開く */
		public void Open(PopupType type, params string[] insert)
		{
			// 種類指定
			currentType = type;

			// アクティブ化して開始
			if (null != module.BaseAnimator)
			{
				// Setup, or the end of the previous out animation, left this object inactive.
				// Reactivating it lets the in animation play.
				module.BaseAnimator.gameObject.SetActive(true);
			}

			// アニメーションをセットアップ
			CommonAnimationState.SetTarget(module.BaseAnimator, this.gameObject);

			// 描画開始
			module.BaseAnimator.SetInteger("State", ANIMSTATE_IN);

			// ボタンを押されていない状態にリセット
			pushButton   = ButtonType.Undef;
			
			// 即キャンセル防止用
			closeWait = false;

			// The row fetched here decides the opening sound, the message and the button layout.
			// closeWait was cleared just above, so a reopened popup accepts presses at once.
			PopupData data = popupDataList[(int)type];

			// エラーなら専用SEを鳴らす
			if (data.ErrorWindow == true)
			{
				Sound.Instance.PlaySE(Sound.SELabel.sys_error);
			}
			else
			{
				Sound.Instance.PlaySE(Sound.SELabel.sys_window_open);
			}

			// メッセージを表示
			if(data.Message != null)
			{
				// The label's enum name is used as the message key. The insert strings are set
				// before ApplyLocalizeData is called.
				this.module.LocalizeText.SetMessageData(data.Message,data.MessageLabel.ToString());
				this.module.LocalizeText.SetInsertText(insert);
				this.module.LocalizeText.ApplyLocalizeData();
			}

			// ボタン初期化
			if (module.BtnYes != null)
			{
				// Every button is hidden and re-enabled first, which undoes the disabling done by
				// the previous press. The switch below then shows only the buttons the row's
				// pattern needs.
				module.BtnYes.gameObject.SetActive(false);
				module.BtnYes.enabled = true;
			}
			if (module.BtnNo != null)
			{
				module.BtnNo.gameObject.SetActive(false);
				module.BtnNo.enabled = true;
			}
			if (module.BtnOk != null)
			{
				module.BtnOk.gameObject.SetActive(false);
				module.BtnOk.enabled = true;
			}

			switch(data.Button)
			{
			case ButtonPattern.YesNo:
				// YES/NOボタンが表示
				if (module.BtnYes != null)
				{
					module.BtnYes.gameObject.SetActive(true);
					module.BtnYes.transform.localPosition = btnYesPos;
				}
				if (module.BtnNo != null)
				{
					module.BtnNo.gameObject.SetActive(true);
					module.BtnNo.transform.localPosition = btnNoPos;
				}

				break;
			case ButtonPattern.OK:
				// OKボタンのみ表示
				if (module.BtnOk != null)
				{
					module.BtnOk.gameObject.SetActive(true);
					module.BtnOk.transform.localPosition = btnOkPos;
				}
				break;
			// None leaves every button hidden, so no handler or back key accepts a press. The
			// popup closes only when Close is called.
			case ButtonPattern.None:
				// なし
				break;
			}

			// ボタンにセットされているイベントは削除しておく
			ClearButtonEvent();
		}		

		/** ポップアップを閉じる */
		public void Close()
		{
			// Without an animator nothing happens and closeWait stays false. Otherwise closeWait
			// blocks the back key and hides the result until OnRecieveStateExit sees the Out state
			// end.
			if (null != module.BaseAnimator)
			{
				// SE
				Sound.Instance.PlaySE(Sound.SELabel.sys_window_close);

				// 消灯
				module.BaseAnimator.SetInteger("State", ANIMSTATE_OUT);
				
				// 操作不能にしておく
				closeWait = true;
			}
		}

		/** どっちのボタンが押されたかチェックする */
		public ButtonType GetResult()
		{
			// While the out animation runs this returns Undef even after a press. Callers see Yes,
			// No or OK only once the popup has finished closing; before any press, pushButton is
			// the Undef that Open set.
			if (this.closeWait == true)
			{
				return ButtonType.Undef;
			}

			return this.pushButton;
		}

		/** ボタンのイベントをセットする */
		public void SetButtonEvent(ButtonType btnType, UnityAction callBack)
		{
			// Call this after Open, since Open ends by clearing all three events. Each call
			// replaces the button's previous callback; a null callback just clears it, and Undef
			// changes nothing.
			UnityEvent target = null;

			switch (btnType)
			{
				case ButtonType.Yes : target = eventBtnPushYes; break;
				case ButtonType.No	: target = eventBtnPushNo; break;
				case ButtonType.OK	: target = eventBtnPushOK; break;
				default:
					break;
			}

			if (target != null)
			{
				target.RemoveAllListeners();
				
				// 今回のコールバック設定
				if(callBack != null)
				{
					target.AddListener(callBack);
				}
			}
		}

		/** ボタンのイベントを削除する */
		public void ClearButtonEvent()
		{
			if (eventBtnPushYes != null)
			{
				eventBtnPushYes.RemoveAllListeners();
			}
			if (eventBtnPushNo != null)
			{
				eventBtnPushNo.RemoveAllListeners();
			}
			if (eventBtnPushOK != null)
			{
				eventBtnPushOK.RemoveAllListeners();
			}
		}

		// YES/NOボタン：YESイベント
		public void OnYesButtonEvent()
		{
			// A press counts only when the Yes button is shown and the current row uses the YesNo
			// pattern.
			if (eventBtnPushYes == null)
			{
				return;
			}
			if (module.BtnYes == null
			 || module.BtnYes.gameObject.activeSelf == false)
			{
				return;
			}
			if (popupDataList[(int)currentType].Button != ButtonPattern.YesNo)
			{
				return;
			}

			// SE
			Sound.Instance.PlaySE(Sound.SELabel.sys_ok);

			// ボタンを一旦規制
			if (module.BtnYes != null)
			{
				// Disabling all three Button components blocks further clicks until the next Open
				// re-enables them.
				module.BtnYes.enabled = false;
			}
			if (module.BtnNo != null)
			{
				module.BtnNo.enabled = false;
			}
			if (module.BtnOk != null)
			{
				module.BtnOk.enabled = false;
			}

			// The callback runs before Close and before pushButton is set, so inside it GetResult
			// still returns Undef.
			eventBtnPushYes.Invoke();

			// ウィンドウを閉じる
			Close();
			
			// Yesが押されたことにする
			pushButton = ButtonType.Yes;
		}

		// YES/NOボタン：NOイベント
		public void OnNoButtonEvent()
		{
			// Same checks and order as the Yes handler, but with the cancel sound and a No result.
			if (eventBtnPushNo == null)
			{
				return;
			}
			if (module.BtnNo == null
			 || module.BtnNo.gameObject.activeSelf == false)
			{
				return;
			}
			if (popupDataList[(int)currentType].Button != ButtonPattern.YesNo)
			{
				return;
			}

			// SE
			Sound.Instance.PlaySE(Sound.SELabel.sys_cancel);

			if (module.BtnYes != null)
			{
				module.BtnYes.enabled = false;
			}
			if (module.BtnNo != null)
			{
				module.BtnNo.enabled = false;
			}
			if (module.BtnOk != null)
			{
				module.BtnOk.enabled = false;
			}

			eventBtnPushNo.Invoke();

			// ウィンドウを閉じる
			Close();
			
			// Noが押されたことにする
			pushButton = ButtonType.No;
		}
		
		// OK ボタン：OKイベント
		public void OnOkButtonEvent()
		{
			// Same checks and order as the Yes handler, but the row must use the OK pattern.
			if (eventBtnPushOK == null)
			{
				return;
			}
			if (module.BtnOk == null
			 || module.BtnOk.gameObject.activeSelf == false)
			{
				return;
			}
			if (popupDataList[(int)currentType].Button != ButtonPattern.OK)
			{
				return;
			}
			
			// SE
			Sound.Instance.PlaySE(Sound.SELabel.sys_ok);
			
			if (module.BtnYes != null)
			{
				module.BtnYes.enabled = false;
			}
			if (module.BtnNo != null)
			{
				module.BtnNo.enabled = false;
			}
			if (module.BtnOk != null)
			{
				module.BtnOk.enabled = false;
			}

			eventBtnPushOK.Invoke();
			
			// ウィンドウを閉じる
			Close();
			
			// OKが押されたことにする
			pushButton = ButtonType.OK;
		}
		
		// 有効なボタンを押されたことにする（バックキーなど別途対応している部分が押されたフリ）
		public void TriggerButton(ButtonType button)
		{
			// These checks repeat the handlers' own checks, so asking for a button the dialog
			// lacks returns without invoking onClick. Undef matches no case and does nothing.
			switch(button)
			{
			case ButtonType.Yes:
				if (module.BtnYes == null
				 || module.BtnYes.gameObject.activeSelf == false)
				{
					return;
				}
				if (popupDataList[(int)currentType].Button != ButtonPattern.YesNo)
				{
					return;
				}

				// Invoking onClick runs the same handler a tap would, including its sound,
				// callback and Close.
				module.BtnYes.onClick.Invoke();
				break;

			case ButtonType.No:
				if (module.BtnNo == null
				 || module.BtnNo.gameObject.activeSelf == false)
				{
					return;
				}
				if (popupDataList[(int)currentType].Button != ButtonPattern.YesNo)
				{
					return;
				}

				module.BtnNo.onClick.Invoke();
				break;

			case ButtonType.OK:
				if (module.BtnOk == null
				 || module.BtnOk.gameObject.activeSelf == false)
				{
					return;
				}
				if (popupDataList[(int)currentType].Button != ButtonPattern.OK)
				{
					return;
				}

				module.BtnOk.onClick.Invoke();
				break;
			}
		}
	

		// ステートが終了したら呼び出されます
		public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Only the end of the Out state matters; the In state ending changes nothing.
			switch(state.state)
			{
			// アニメーション状態：イン終了
			case AnimationState.In:
				break;

			// アニメーション状態：アウト終了
			case AnimationState.Out:
				// Resetting State to the hide value lets the next Open's switch to the in value
				// start the animation again. Clearing currentType turns off back-key handling
				// until the next Open.
				module.BaseAnimator.SetInteger("State", ANIMSTATE_HIDE);	// 初期化
				module.BaseAnimator.gameObject.SetActive(false);		// 非アクティブ化して待機

				closeWait = false;
				currentType = PopupType.Undef;

				break;					
			}
		}

		public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}
}
