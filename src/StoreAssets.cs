/*
 * Gives Soomla its store catalogue: a list of single-use goods, each bought through the market by
 * product ID, with no virtual currencies, currency packs or categories. Shop passes its item code
 * to StoreInventory.BuyItem, so real-money codes from the server have to match the item IDs listed
 * here.
 */
using Soomla.Store;

public class StoreAssets : IStoreAssets
{
    // see IStoreAssets for more methods.
    public int GetVersion() {
      // Returns a fixed version number for this catalogue.
      return 0;
    }

    public VirtualGood[] GetGoods() {
      // The same static array is returned on every call.
      return VGs;
    }

    // there are no VCs, VC packs, or categories in this economy, so
    // just return empty arrays.
    public VirtualCurrency[] GetCurrencies() {
         return new VirtualCurrency[0];
    }

    public VirtualCurrencyPack[] GetCurrencyPacks() {
         return new VirtualCurrencyPack[0];
    }

    public VirtualCategory[] GetCategories() {
      return new VirtualCategory[0];
    }


    /// <summary>
    /// Each good is built from a name, a description, the item ID that Shop passes to BuyItem, and
    /// a market purchase type with its product ID. There are six diamond goods with IDs 101 to 106
    /// and six coin goods with IDs 121 to 126.
    /// </summary>
    public static VirtualGood[] VGs =
    {
      new SingleUseVG(
        "Diamond 5",
        "Desc",
        "101",
        new PurchaseWithMarket("diamonds_5", 1)
      ),
      new SingleUseVG(
        "Diamond 10",
        "Desc",
        "102",
        new PurchaseWithMarket("diamonds_10", 1)
      ),
      new SingleUseVG(
        "Diamond 25",
        "Desc",
        "103",
        new PurchaseWithMarket("diamonds_25", 1)
      ),
      new SingleUseVG(
        "Diamond 50",
        "Desc",
        "104",
        new PurchaseWithMarket("diamonds_50", 1)
      ),
      new SingleUseVG(
        "Diamond 100",
        "Desc",
        "105",
        new PurchaseWithMarket("diamonds_100", 1)
      ),
      new SingleUseVG(
        "Diamond 500",
        "Desc",
        "106",
        new PurchaseWithMarket("diamonds_500", 1)
      ),
      new SingleUseVG(
        "Coin 2500",
        "Desc",
        "121",
        new PurchaseWithMarket("coins_2500", 1)
      ),
      new SingleUseVG(
        "Coin 10000",
        "Desc",
        "122",
        new PurchaseWithMarket("coins_10000", 1)
      ),
      new SingleUseVG(
        "Coin 20000",
        "Desc",
        "123",
        new PurchaseWithMarket("coins_20000", 1)
      ),
      new SingleUseVG(
        "Coin 50000",
        "Desc",
        "124",
        new PurchaseWithMarket("coins_50000", 1)
      ),
      new SingleUseVG(
        "Coin 100000",
        "Desc",
        "125",
        new PurchaseWithMarket("coins_100000", 1)
      ),
      new SingleUseVG(
        "Coin 500000",
        "Desc",
        "126",
        new PurchaseWithMarket("coins_500000", 1)
      )
    };
}
