// Stand-in for Unity IAP (UnityEngine.Purchasing): Product, PurchaseFailureReason and a small store,
// StandInStore, that the game's own Purchaser calls. This billing stand-in answers unpaid:
//   StandInStore.Initialize(productIds, onInitialized, onPurchased, onPurchaseFailed)
//                                                       - completes after InitFrames frames; every id gets a
//                                                         Product with the placeholder price "$0.99";
//                                                         onPurchased / onPurchaseFailed take purchases the
//                                                         store delivers outside a request: it delivers none
//   StandInStore.IsInitialized, StandInStore.WithId(id) - the Product, or null (unknown id / not initialized)
//   StandInStore.Purchase(id, onSuccess, onFailure)     - answers after AnswerFrames frames: onFailure with
//                                                         PaymentDeclined (PurchasingUnavailable before the
//                                                         store is initialized, ProductUnavailable for an
//                                                         unknown id, ExistingPurchasePending while another
//                                                         purchase is unanswered)
//   StandInStore.RestorePurchases(onRestored, onFinished)
//                                                       - each restored product goes to onRestored, then
//                                                         onFinished; after AnswerFrames frames it answers
//                                                         false: nothing was restored
//   StandInStore.ConfirmPendingPurchase(product)        - accepted, nothing to do
// Only a test's own call makes a purchase succeed: `StandInStore.NextPurchaseSucceeds = true;` makes the next
// Purchase call of a known product (store initialized) answer onSuccess; the flag is used up by that call and
// cleared on Engine.Reset. Nothing else (no key, option, setting or environment variable) changes the answers.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    public class Product
    {
        internal Product(string price) { LocalizedPriceString = price; }

        public string LocalizedPriceString { get; private set; }
    }

    public static class StandInStore
    {
        public const int InitFrames = 10;
        public const int AnswerFrames = 30;
        public const string PlaceholderPrice = "$0.99";

        // Test-only, one-shot: the next purchase succeeds. Cleared when used and on Engine.Reset.
        public static bool NextPurchaseSucceeds { get; set; }

        public static bool IsInitialized { get; private set; }

        private static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        private static bool purchasePending;
        private static int generation;

        static StandInStore()
        {
            Engine.Resetting += () =>
            {
                NextPurchaseSucceeds = false;
                IsInitialized = false;
                products.Clear();
                purchasePending = false;
                generation++;
            };
        }

        public static void Initialize(IEnumerable<string> productIds, Action onInitialized,
            Action<Product> onPurchased, Action<Product, PurchaseFailureReason> onPurchaseFailed)
        {
            List<string> ids = new List<string>(productIds ?? new string[0]);
            int gen = generation;
            FrameDelay.After(InitFrames, () =>
            {
                if (gen != generation) return;
                foreach (string id in ids)
                {
                    if (id != null && !products.ContainsKey(id)) products[id] = new Product(PlaceholderPrice);
                }
                IsInitialized = true;
                if (onInitialized != null) onInitialized();
            });
        }

        public static Product WithId(string productId)
        {
            Product p;
            return IsInitialized && productId != null && products.TryGetValue(productId, out p) ? p : null;
        }

        public static void Purchase(string productId, Action<Product> onSuccess, Action<Product, PurchaseFailureReason> onFailure)
        {
            Product product = WithId(productId);
            PurchaseFailureReason reason = PurchaseFailureReason.PaymentDeclined;
            bool success = false, ownsPending = false;
            if (!IsInitialized) reason = PurchaseFailureReason.PurchasingUnavailable;
            else if (product == null) reason = PurchaseFailureReason.ProductUnavailable;
            else if (purchasePending) reason = PurchaseFailureReason.ExistingPurchasePending;
            else
            {
                success = NextPurchaseSucceeds;
                NextPurchaseSucceeds = false;
                purchasePending = ownsPending = true;
            }
            int gen = generation;
            FrameDelay.After(AnswerFrames, () =>
            {
                if (gen != generation) return;
                if (ownsPending) purchasePending = false;
                if (success) { if (onSuccess != null) onSuccess(product); }
                else if (onFailure != null) onFailure(product, reason);
            });
        }

        public static void RestorePurchases(Action<Product> onRestored, Action<bool> onFinished)
        {
            int gen = generation;
            FrameDelay.After(AnswerFrames, () =>
            {
                if (gen != generation) return;
                if (onFinished != null) onFinished(false);
            });
        }

        public static void ConfirmPendingPurchase(Product product)
        {
        }
    }
}
