/*
 * Wraps a purchaser for a single ad-removal product and exposes its progress as a state that
 * callers poll. Buy and Restore set the state to Wait and hand callbacks to the purchaser, and
 * those callbacks later set Success or Failure. A successful purchase marks the save data as
 * ad-free and reserves a save. Callers poll GetBuyResult, then call ReserveSave to write the file
 * and ClearBuyResult to reset the state. Setup registers the same success and failure callbacks
 * when it initializes the purchaser.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace QuavoNor {
public class StoreSystem : SingletonBaseBehaviour<StoreSystem> {
	public static string productId_NoAd = "ad_off";		// 課金ID(仮)

	private BuyResult buyResult;
	private PurchaseFailureReason storeResult;
	private bool saveReserve;

	public enum BuyResult {
		None,		// なし.
		Wait,		// 通信中.
		Success,	// 購入成功.
		Failure,	// 失敗.
	}


	// 購入成功時に呼ばれるよー.
	private void onBuySuccess(UnityEngine.Purchasing.Product product) {
		buyResult = BuyResult.Success;
		Singleton<SaveSystem>.Instance.SetData_NoAd(true, false);
		// The ad-free flag goes into the save data now, but the file write is deferred until
		// ReserveSave is called.
		saveReserve = true;
		Purchaser.Instance.ConfirmPendingPurchase(product);
	}


	private void onRestore(bool success) {
		if(!success) {
			buyResult = BuyResult.Failure;
			return;
		}
		// AppStoreでは何もしない？.
		buyResult = BuyResult.Success;
	}


	// 購入失敗時に呼ばれるよー.
	private void onBuyFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason reason) {
		// The store reason is stored apart from the state, so a screen that sees Failure can map
		// it to a code with GetErrorCode.
		storeResult = reason;
		buyResult = BuyResult.Failure;
	}


	// 起動1フレーム目.
	override public void OnAwake() {
	}


	// 最初のUpdateがくる前に呼ばれる処理.
	override public void OnStart() {
	}


	// 毎フレーム呼ばれる.
	override public void OnUpdate() {
	}


	/*****************************************************/
	// セットアップ
	public void Setup() {
		Purchaser.Instance.Initialize(new Purchaser.SuccessEvent(onBuySuccess), new Purchaser.FailureEvent(onBuyFailed));
	}


	// 価格の取得.
	public string GetPrice() {
		string price = Purchaser.Instance.GetPrice(productId_NoAd);
		return price;
	}


	// 課金開始.
	public Purchaser.BuyFailureReason Buy() {
		// 購入済か確認（基本はここで返して終わり).
		if(IsBuy()) {
			// When the product is already owned, Success is reported at once without contacting
			// the store, so a caller that polls moves straight on.
			buyResult = BuyResult.Success;
			return Purchaser.BuyFailureReason.None;
		}

		// 通信開始.
		buyResult = BuyResult.Wait;

		// ストアAPIに購入要求.
		Purchaser.BuyFailureReason failure = Purchaser.Instance.BuyProductID(productId_NoAd, new Purchaser.SuccessEvent(onBuySuccess), new Purchaser.FailureEvent(onBuyFailed));
		// A value other than None means the purchaser refused the request. buyResult was set to
		// Wait before the call and is left that way unless a callback changes it.
		return failure;
	}


	// 課金結果取得.
	public BuyResult GetBuyResult() {
		return buyResult;
	}


	// 課金結果リセット.
	public void ClearBuyResult() {
		buyResult = BuyResult.None;
	}


	// ストア通信結果取得.
	public PurchaseFailureReason GetStoreResult() {
		return storeResult;
	}


	// 課金済か.
	public bool IsBuy() {
		return Singleton<SaveSystem>.Instance.GetData_NoAd();
	}


	// 復元.
	public Purchaser.BuyFailureReason Restore() {
		buyResult = BuyResult.Wait;

		return Purchaser.Instance.RestorePurchases(new Purchaser.RestoreEvent(onRestore), new Purchaser.SuccessEvent(onBuySuccess), new Purchaser.FailureEvent(onBuyFailed)); 
	}


	// セーブ予約がある場合呼んでください.
	public bool ReserveSave() {
		// Returns whether a write happened. The flag is cleared after saving, so repeated calls
		// write only once per reservation.
		if(false == saveReserve) return false;

		Singleton<SaveSystem>.Instance.Save();
		saveReserve = false;
		return true;
	}


	// エラーコード取得.
	public static int GetErrorCode(Purchaser.BuyFailureReason value) {
		// 独自定義.
		int code = -1;

		// Purchaser reasons map to 100–106 here and store reasons map to 110–117 below, so the two
		// ranges never overlap. Any reason not listed gives -1.
		switch(value) {
			case Purchaser.BuyFailureReason.NotInitialization:	code = 100;	break;
			case Purchaser.BuyFailureReason.Initializing:		code = 101;	break;
			case Purchaser.BuyFailureReason.UnknownItem:		code = 102;	break;
			case Purchaser.BuyFailureReason.NotReceiveMessage:	code = 103;	break;
			case Purchaser.BuyFailureReason.NetworkUnavailable:	code = 104;	break;
			case Purchaser.BuyFailureReason.NotSupported:		code = 105;	break;
			case Purchaser.BuyFailureReason.Unknown:			code = 106;	break;
		}
		return code;
	}


	// エラーコード取得.
	public static int GetErrorCode(PurchaseFailureReason value) {
		// 独自定義.
		int code = -1;

		switch(value) {
			case PurchaseFailureReason.PurchasingUnavailable:		code = 110;	break;
			case PurchaseFailureReason.ExistingPurchasePending:		code = 111;	break;
			case PurchaseFailureReason.ProductUnavailable:			code = 112;	break;
			case PurchaseFailureReason.SignatureInvalid:			code = 113;	break;
			case PurchaseFailureReason.UserCancelled:				code = 114;	break;
			case PurchaseFailureReason.PaymentDeclined:				code = 115;	break;
			case PurchaseFailureReason.DuplicateTransaction:		code = 116;	break;
			case PurchaseFailureReason.Unknown:						code = 117;	break;
		}
		return code;
	}
}

} // QuavoNor
