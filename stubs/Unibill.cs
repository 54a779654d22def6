// Stand-in for Unibill, the in-app billing store: reads the game's inventory data file and answers
// every purchase unpaid. Only a test's own call to CompletePurchaseForTest completes one.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Unibill
{
    public enum UnibillState
    {
        SUCCESS
    }

    public class PurchasableItem
    {
        public string Id { get; internal set; }
        public string localizedDescription { get; internal set; }
        public decimal priceInLocalCurrency { get; internal set; }
        public string isoCurrencySymbol { get; internal set; }
        public string localizedPriceString => priceInLocalCurrency + " " + isoCurrencySymbol;
    }

    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; internal set; }
    }

    public class PurchaseFailedEvent
    {
        public PurchasableItem PurchasedItem { get; internal set; }
        public string Reason { get; internal set; }
    }

    public static class Unibiller
    {
        public static event Action<UnibillState> onBillerReady;
        public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
        public static event Action<PurchaseFailedEvent> onPurchaseFailed;
#pragma warning disable CS0067 // never raised by this store
        public static event Action<bool> onTransactionsRestored;
#pragma warning restore CS0067

        public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];

        // Reads Resources/unibillInventory.json and reports the store ready.
        public static void Initialise()
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "unibillInventory.json"))))
            {
                AllPurchasableItems = doc.RootElement.GetProperty("purchasableItems").EnumerateArray().Select(item => new PurchasableItem
                {
                    Id = item.GetProperty("id").GetString(),
                    localizedDescription = item.GetProperty("description").GetString(),
                    priceInLocalCurrency = item.GetProperty("price").GetDecimal(),
                    isoCurrencySymbol = item.GetProperty("currency").GetString()
                }).ToArray();
            }
            onBillerReady?.Invoke(UnibillState.SUCCESS);
        }

        // The store answers unpaid.
        public static void initiatePurchase(string purchasableId, string developerPayload)
        {
            // Every purchase fails here, unlike Unibill, which hands the purchase to the
            // platform's store.
            var item = AllPurchasableItems.FirstOrDefault(i => i.Id == purchasableId);
            onPurchaseFailed?.Invoke(new PurchaseFailedEvent { PurchasedItem = item, Reason = "unpaid" });
        }

        // For tests only: the store reports the item paid.
        public static void CompletePurchaseForTest(string purchasableId)
        {
            var item = AllPurchasableItems.First(i => i.Id == purchasableId);
            onPurchaseCompleteEvent?.Invoke(new PurchaseEvent { PurchasedItem = item });
        }
    }
}
