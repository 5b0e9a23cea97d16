/*
 * Wraps StandInStore for buying. Initialize registers the NoAd product and sets the flags when
 * setup finishes. BuyProductID and RestorePurchases first pass checkStore, then mark a request as
 * pending until the store answers. Store replies reach the caller's delegates unchanged. A request
 * that cannot start returns a BuyFailureReason and calls nothing back.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace QuavoNor
{
	/// <summary>
	/// 課金（ストアへの窓口）
	/// ストアの返答をそのままコールバックに渡す（購入の成否はストアが決める）
	/// </summary>
	public class Purchaser : Singleton<Purchaser>
	{
		public enum BuyFailureReason
		{
			None,					// 要求できた（結果はコールバック）
			NotInitialization,		// 初期化されていない
			Initializing,			// 初期化中
			UnknownItem,			// 知らない商品
			NotReceiveMessage,		// 前の要求の返答待ち
			NetworkUnavailable,
			NotSupported,
			Unknown,
		}

		public delegate void SuccessEvent(Product product);
		public delegate void FailureEvent(Product product, PurchaseFailureReason reason);
		public delegate void RestoreEvent(bool success);

		private bool isInitializing;
		private bool isInitialized;
		private bool isWaitAnswer;

		/// <summary>
		/// ストアの初期化（商品は広告削除のみ）
		/// onSuccess / onFailure は要求の外でストアから届く購入のためのもの
		/// </summary>
		public void Initialize(SuccessEvent onSuccess, FailureEvent onFailure)
		{
			this.isInitializing = true;
			this.isInitialized = false;
			this.isWaitAnswer = false;
			// onSuccess and onFailure are turned into delegates with .Invoke as this call is
			// built, so both must be non-null here.
			StandInStore.Initialize(new string[] { StoreSystem.productId_NoAd }, () =>
			{
				this.isInitializing = false;
				this.isInitialized = true;
			}, onSuccess.Invoke, onFailure.Invoke);
		}

		/// <summary>
		/// 価格表示（わからなければ空）
		/// </summary>
		public string GetPrice(string productId)
		{
			Product product = StandInStore.WithId(productId);
			// An unknown id gives an empty string rather than null.
			return (null != product) ? product.LocalizedPriceString : string.Empty;
		}

		/// <summary>
		/// 購入要求
		/// </summary>
		public BuyFailureReason BuyProductID(string productId, SuccessEvent onSuccess, FailureEvent onFailure)
		{
			BuyFailureReason reason = checkStore();
			if (BuyFailureReason.None != reason)
			{
				return reason;
			}
			if (null == StandInStore.WithId(productId))
			{
				return BuyFailureReason.UnknownItem;
			}

			// The flag is set before Purchase, so a second request made before the answer gets
			// NotReceiveMessage. Both callbacks clear it before they pass the result on.
			this.isWaitAnswer = true;
			StandInStore.Purchase(productId,
				(product) => { this.isWaitAnswer = false; onSuccess(product); },
				(product, failure) => { this.isWaitAnswer = false; onFailure(product, failure); });
			return BuyFailureReason.None;
		}

		/// <summary>
		/// 購入情報の復元（復元された商品は onSuccess、終わったら onRestore）
		/// </summary>
		public BuyFailureReason RestorePurchases(RestoreEvent onRestore, SuccessEvent onSuccess, FailureEvent onFailure)
		{
			BuyFailureReason reason = checkStore();
			if (BuyFailureReason.None != reason)
			{
				return reason;
			}

			this.isWaitAnswer = true;
			// Only the restore-finished callback clears the pending flag. Restored products go to
			// onSuccess without touching it.
			StandInStore.RestorePurchases(onSuccess.Invoke, (success) => { this.isWaitAnswer = false; onRestore(success); });
			return BuyFailureReason.None;
		}

		/// <summary>
		/// 購入の完了をストアに伝える
		/// </summary>
		public void ConfirmPendingPurchase(Product product)
		{
			StandInStore.ConfirmPendingPurchase(product);
		}

		/// <summary>
		/// Checks run in this order: initializing, then not initialized, then waiting. For example,
		/// during Initialize isInitializing is true and isInitialized is false, so Initializing is
		/// returned first.
		/// </summary>
		private BuyFailureReason checkStore()
		{
			if (this.isInitializing)
			{
				return BuyFailureReason.Initializing;
			}
			if (!this.isInitialized)
			{
				return BuyFailureReason.NotInitialization;
			}
			if (this.isWaitAnswer)
			{
				return BuyFailureReason.NotReceiveMessage;
			}
			return BuyFailureReason.None;
		}
	}
}
