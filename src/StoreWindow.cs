/*
 * Runs the ad-removal store window as a per-frame phase machine, driven by button flags, animation
 * callbacks and results polled from StoreSystem and Popup. Open shows the canvas, rebinds the
 * buttons and starts the in animation; when that animation exits, the window enters the wait phase
 * and accepts input. The buy and restore phases start a request once, then poll until a result
 * arrives, grant coins on success, and show a popup whose OK returns to waiting. Close plays the
 * out animation, and when it exits the window returns to the hidden phase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace QuavoNor {

/*****************************************************************************
	ストアウィンドウ
*****************************************************************************/
public class StoreWindow : BasePhaseBehaviour, IAnimationStateReciever {
	[SerializeField] private Button BtnYes;
	[SerializeField] private Button BtnNo;
	[SerializeField] private Button BtnBack;
	[SerializeField] private Button BtnRestore;

	[SerializeField] private Canvas ParentCanvas;
	[SerializeField] private LocalizeText infoText;
	[SerializeField] private Text priceText;

	[SerializeField] private GameObject priceObject;

	// フェーズ.
	private const int PHASE_NONE = 0;
	private const int PHASE_HIDE = 1;
	private const int PHASE_OPEN = 2;
	private const int PHASE_WAIT = 3;
	private const int PHASE_CLOSE = 4;
	private const int PHASE_BUY = 5;
	private const int PHASE_BUY_SUCESS = 11;
	private const int PHASE_BUY_ERROR = 12;
	private const int PHASE_STORE_ERROR = 13;
	/// <summary>
	/// Phase numbers only need to be distinct; they are not in order.
	/// </summary>
	private const int PHASE_RESTORE = 7;

	private	Animator anim;
	private static readonly string ANIM_PARAM = "State";

	// アニメステート.
	private const int ANIMSTATE_HIDE = 0;
	private const int ANIMSTATE_IN = 1;
	private const int ANIMSTATE_OUT = 2;

	/// <summary>
	/// These flags are set by the button listeners and read by phaseWait on a later update.
	/// phaseWait clears them each time the phase is entered.
	/// </summary>
	private bool clickYesFlag = false;
	private bool clickNoFlag = false;
	private bool clickRestoreFlag = false;
	private bool isSoldOut;

	private Purchaser.BuyFailureReason buyFailure;

	//--------------------------------------------------
	override public void OnAwake() {
		anim = GetComponent<Animator>();

		gameObject.SetActive(false);

		ChangePhase(PHASE_HIDE);
	}


	override public void OnUpdate() {
		switch (GetCurrentPhase()) {
			case PHASE_HIDE:			phaseHide();			break;
			case PHASE_OPEN:			phaseOpen();			break;
			case PHASE_WAIT:			phaseWait();			break;
			case PHASE_CLOSE:			phaseClose();			break;
			case PHASE_BUY:				phaseBuy();				break;
			case PHASE_BUY_SUCESS:		phaseBuySuccess();		break;
			case PHASE_BUY_ERROR:		phaseBuyError();		break;
			case PHASE_STORE_ERROR:		phaseStoreError();		break;
			case PHASE_RESTORE:			phaseRestore();			break;
		}
	}


	private void phaseHide() {
		if(PhaseOnceCall()) {
			gameObject.SetActive(false);
			ParentCanvas.enabled = false;
		}
	}


	/// <summary>
	/// There is no per-frame work here; the animation exit callback moves the phase on.
	/// </summary>
	private void phaseOpen() {
	}

	private void phaseWait() {
		if(PhaseOnceCall()) {
			clickYesFlag = false;
			clickNoFlag = false;
			clickRestoreFlag = false;

			// ボタン入力開放.
			setControlEnable(true);
		}

		// Flags are checked in order, so if two are set in the same frame, buy wins over close and
		// close wins over restore.
		if(clickYesFlag) {
			ChangePhase(PHASE_BUY);
			setControlEnable(false);
		}
		else if(clickNoFlag) {
			// Close requires the wait phase, which holds here, so the out animation starts.
			Close();
		}
		else if(clickRestoreFlag) {
			ChangePhase(PHASE_RESTORE);
			setControlEnable(false);
		}
	}


	private void phaseClose() {
	}


	private void phaseBuy() {
		if(PhaseOnceCall()) {
			buyFailure = StoreSystem.Instance.Buy();
			// A refusal goes straight to the error popup. Otherwise the first frame only starts
			// the request, and polling begins on the next frame.
			if(Purchaser.BuyFailureReason.None != buyFailure) {
				ChangePhase(PHASE_BUY_ERROR);
			}
			return;
		}

		switch(StoreSystem.Instance.GetBuyResult()) {
			case StoreSystem.BuyResult.Wait:
				return;

			// None, with no result recorded, sends the window back to waiting without any popup.
			case StoreSystem.BuyResult.None:
				ChangePhase(PHASE_WAIT);
				return;

			case StoreSystem.BuyResult.Failure:
				ChangePhase(PHASE_STORE_ERROR);
				return;

			case StoreSystem.BuyResult.Success:
				// This case is reached both for a new purchase and when Buy finds the product
				// already owned; coins are added in either case.
				SaveSystem.Instance.GetData().Coin += GameParam.Entity.NoAdCoin;
				break;
		}

		// The file is written only if a purchase callback reserved a save.
		StoreSystem.Instance.ReserveSave();
		isSoldOut = StoreSystem.Instance.IsBuy();
		applySoldOutMode(isSoldOut);
		ChangePhase(PHASE_BUY_SUCESS);
	}


	private void phaseBuySuccess() {
		if(PhaseOnceCall()) {
			Popup.Instance.Open(Popup.PopupType.BonusCoin, GameParam.Entity.NoAdCoin.ToString());
		}

		// The window stays in this phase every frame until the popup reports OK.
		if(Popup.ButtonType.OK != Popup.Instance.GetResult()) return;

		ChangePhase(PHASE_WAIT);
	}


	// ポップアップで通信エラーを表示してウィンドウを閉じる.
	private void phaseBuyError() {
		if(PhaseOnceCall()) {
			// Purchaser reasons map to codes 100–106, or to -1 if not listed.
			int code = StoreSystem.GetErrorCode(buyFailure);
			Popup.Instance.Open(Popup.PopupType.BuyError, code.ToString());
		}

		if(Popup.ButtonType.OK != Popup.Instance.GetResult()) return;

		ChangePhase(PHASE_WAIT);
	}


	// ストアAPIエラー.
	private void phaseStoreError() {
		if(PhaseOnceCall()) {
			PurchaseFailureReason storeResult = StoreSystem.Instance.GetStoreResult();
			int code = StoreSystem.GetErrorCode(storeResult);
			// A user cancel shows a cancel popup with no code; every other store reason shows its
			// code from 110–117.
			switch(storeResult) {
				case PurchaseFailureReason.UserCancelled:
					Popup.Instance.Open(Popup.PopupType.BuyCancel);
					break;
				default:
					Popup.Instance.Open(Popup.PopupType.BuyError, code.ToString());
					break;
			}
		}

		if(Popup.ButtonType.OK != Popup.Instance.GetResult()) return;

		ChangePhase(PHASE_WAIT);
	}


	private void phaseRestore() {
		if(PhaseOnceCall()) {
			Purchaser.BuyFailureReason failure = StoreSystem.Instance.Restore();
			if(Purchaser.BuyFailureReason.None != failure) {
				// If the restore cannot start, the window returns to waiting with no popup.
				ChangePhase(PHASE_WAIT);
				return;
			}
		}

		// Each result clears the state before opening its popup, so on later frames the switch
		// finds None and only the OK check below runs.
		switch(StoreSystem.Instance.GetBuyResult()) {
			case StoreSystem.BuyResult.Wait:			return;
			case StoreSystem.BuyResult.Failure:
				StoreSystem.Instance.ClearBuyResult();
				Popup.Instance.Open(Popup.PopupType.BuyNoRestore);
				break;
			case StoreSystem.BuyResult.Success:
				StoreSystem.Instance.ClearBuyResult();
				SaveSystem.Instance.GetData().Coin += GameParam.Entity.NoAdCoin;
				isSoldOut = StoreSystem.Instance.IsBuy();
				StoreSystem.Instance.ReserveSave();
				Popup.Instance.Open(Popup.PopupType.BuyRestore);
				break;
		}

		if(Popup.ButtonType.OK != Popup.Instance.GetResult()) return;

		// A restored purchase switches the window to its sold-out layout and then goes through the
		// bonus phase, which opens one more popup.
		if(isSoldOut) {
			applySoldOutMode(isSoldOut);
			ChangePhase(PHASE_BUY_SUCESS);
		}
		else {
			ChangePhase(PHASE_WAIT);
		}
	}


	// ウィンドウ内ボタンの有効設定.
	private void setControlEnable(bool enable) {
		// Only the Button components are toggled, so the buttons stay visible while input is
		// blocked.
		BtnYes.enabled = enable;
		BtnNo.enabled = enable;
		BtnBack.enabled = enable;
		BtnRestore.enabled = enable;
	}


	// 課金済表示にするか.
	private void applySoldOutMode(bool soldOut) {
		bool restore = true;
		if(RuntimePlatform.IPhonePlayer != Application.platform &&
			RuntimePlatform.OSXPlayer != Application.platform &&
			RuntimePlatform.OSXEditor != Application.platform) {
			// Restore is offered only on the iPhone and macOS players and in the macOS editor.
			restore = false;
		}
		if(soldOut) {
			BtnYes.gameObject.SetActive(false);
			BtnNo.gameObject.SetActive(false);
			BtnBack.gameObject.SetActive(true);
			BtnRestore.gameObject.SetActive(false);

			// テキスト設定.
			infoText.SetMessageData("StoreSoldOutNoAd");
			infoText.SetInsertText(GameParam.Entity.NoAdCoin.ToString(), GameParam.Entity.LoginCoin.ToString());
			infoText.ApplyLocalizeData();

			priceObject.SetActive(false);
		}
		else {
			BtnYes.gameObject.SetActive(true);
			BtnNo.gameObject.SetActive(true);
			BtnBack.gameObject.SetActive(false);
			BtnRestore.gameObject.SetActive(true && restore);

			// テキスト設定.
			infoText.SetMessageData("StoreBuyNoAd");
			infoText.SetInsertText(GameParam.Entity.NoAdCoin.ToString(), GameParam.Entity.LoginCoin.ToString());
			infoText.ApplyLocalizeData();

			// The price is fetched from the store only for the unsold layout.
			priceText.text = StoreSystem.Instance.GetPrice();

			priceObject.SetActive(true);
		}
	}


	//--------------------------------------------------
	// 公開

	// ウィンドウを開く.
	public void Open() {
		ParentCanvas.enabled = true;

		gameObject.SetActive(true);

		CommonAnimationState.SetTarget(anim, gameObject);

		// ボタンを初期化する
		BtnYes.onClick.RemoveAllListeners();
		BtnNo.onClick.RemoveAllListeners();
		BtnBack.onClick.RemoveAllListeners();
		BtnRestore.onClick.RemoveAllListeners();

		// ボタンイベントの登録
		BtnYes.onClick.AddListener(() => { setControlEnable(false); clickYesFlag = true; });
		BtnNo.onClick.AddListener(() => { setControlEnable(false); clickNoFlag = true; });
		// Back behaves the same as No, and both lead to Close from the wait phase.
		BtnBack.onClick.AddListener(() => { setControlEnable(false); clickNoFlag = true; });
		BtnRestore.onClick.AddListener(() => { setControlEnable(false); clickRestoreFlag = true; });

		isSoldOut = StoreSystem.Instance.IsBuy();
		applySoldOutMode(isSoldOut);

		// サウンド
		Sound.Instance.PlaySE(Sound.SELabel.sys_window_open, 0f);

		// アニメ設定.
		anim.SetInteger(ANIM_PARAM, ANIMSTATE_IN);

		ChangePhase(PHASE_OPEN);
	}


	// ウィンドウが開いているか.
	public new bool IsOpen() {
		// The window counts as open only while it is ready for input. During the buy, restore or
		// popup phases this returns false, and Close ignores calls then.
		return (GetCurrentPhase() == PHASE_WAIT);
	}


	// ウィンドウを閉じる.
	public void Close() {
		// 開いていなければ無視.
		if(IsOpen() == false) return;

		// サウンド
		Sound.Instance.PlaySE(Sound.SELabel.sys_window_close, 0f);

		anim.SetInteger(ANIM_PARAM, ANIMSTATE_OUT);

		setControlEnable(false);

		ChangePhase(PHASE_CLOSE);
	}


	// ウィンドウが閉じているか.
	public bool IsClosed() {
		return (GetCurrentPhase() == PHASE_HIDE);
	}


	public void OnRecieveStateExit(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		switch(state.state) {
	        case AnimationState.In:
				// Only an in-animation exit while opening enables input and starts waiting; exits
				// in other phases are ignored.
				if(GetCurrentPhase() == PHASE_OPEN) {
					setControlEnable(true);
					ChangePhase(PHASE_WAIT);
				}
	        	break;

	        case AnimationState.Out:
	        	if(GetCurrentPhase() == PHASE_CLOSE) {
					ChangePhase(PHASE_HIDE);
				}
	        	break;
    	}
	}


	public void OnRecieveStateEnter(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex){}
	public void OnRecieveStateUpdate(CommonAnimationState state, Animator animator, AnimatorStateInfo stateInfo, int layerIndex){}
}

} // QuavoNor
