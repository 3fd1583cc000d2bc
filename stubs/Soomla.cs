// Stands in for the Soomla store SDK (Soomla.Store) over the Bazaar market: billing answers unpaid,
// a purchase is cancelled; only a test that sets SoomlaStore.TestPays gets it paid.
using System.Collections.Generic;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion ();
		VirtualGood[] GetGoods ();
		VirtualCurrency[] GetCurrencies ();
		VirtualCurrencyPack[] GetCurrencyPacks ();
		VirtualCategory[] GetCategories ();
	}

	public abstract class PurchaseType { }

	public class PurchaseWithMarket : PurchaseType
	{
		public string productId;
		public double price;

		public PurchaseWithMarket (string productId, double price)
		{
			this.productId = productId;
			this.price = price;
		}
	}

	public abstract class PurchasableVirtualItem
	{
		public string Name, Description, ItemId;
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem (string name, string description, string itemId, PurchaseType purchaseType)
		{
			Name = name;
			Description = description;
			ItemId = itemId;
			PurchaseType = purchaseType;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood (string name, string description, string itemId, PurchaseType purchaseType)
			: base (name, description, itemId, purchaseType) { }
	}

	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG (string name, string description, string itemId, PurchaseType purchaseType)
			: base (name, description, itemId, purchaseType) { }
	}

	public class VirtualCurrency { }
	public class VirtualCurrencyPack { }
	public class VirtualCategory { }

	public static class StoreEvents
	{
		public delegate void Action ();

		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action OnBillingNotSupported = delegate { };
		public static System.Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static System.Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
	}

	public static class SoomlaStore
	{
		public static bool Initialized;
		// Test hook: nothing in the Player or the game sets it.
		public static bool TestPays;
		internal static IStoreAssets assets;

		public static void Initialize (IStoreAssets storeAssets)
		{
			assets = storeAssets;
			Initialized = true;
			// The initialized event fires inside Initialize, before it returns, and
			// OnBillingNotSupported is never raised.
			StoreEvents.OnSoomlaStoreInitialized ();
		}
	}

	public static class StoreInventory
	{
		public static void BuyItem (string itemId, string payload)
		{
			// The answer comes before BuyItem returns, where the real store answers only after the
			// market's purchase flow; an unknown itemId passes a null item on.
			VirtualGood item = System.Array.Find (SoomlaStore.assets.GetGoods (), g => g.ItemId == itemId);
			if (SoomlaStore.TestPays)
				StoreEvents.OnMarketPurchase (item, payload, new Dictionary<string, string> { { "purchaseToken", "test-" + itemId } });
			else
				StoreEvents.OnMarketPurchaseCancelled (item);
		}
	}
}
