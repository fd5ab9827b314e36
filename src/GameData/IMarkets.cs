/*
 * IMarket describes one city's stock and its suitcase sales, and IMarkets maps cities to markets
 * and prices items for buying and selling. Like IGameData, IMarkets exposes a loading flag and a
 * U3D task.
 */
using U3D.Threading.Tasks;
using Game.Player;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.ObjectModel;

namespace GameData
{
	public interface IMarket {

		ReadOnlyCollection<MarketItem> items { get; }
		string displayName { get; }
		string displayDescription { get; }
		bool sellsCases { get; }
		/// <summary>
		/// casePrice is a string, whereas IMarkets.PriceOfSuitcaseInMarket returns a MoneyValue for
		/// a city.
		/// </summary>
		string casePrice { get; }

		bool SellsItem (IItem item);
	}

	public interface IMarkets
	{
		bool hasFinishedLoading { get; }
		Task asyncLoadTask { get; }
		Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IItem>> marketsByCity { get; }

		ICityInfo PurchaseCityForComputingSaleMarket (IItem item);
		ICityInfo SaleMarketForItem (IItem item);

		bool SuitcasesForSaleInMarket (ICityInfo city);
		MoneyValue PriceOfSuitcaseInMarket (ICityInfo city);

		MoneyValue SalePriceOfItemInCity (IItem item, ICityInfo city);
		/// <summary>
		/// One method prices both directions, with the selling flag choosing which.
		/// </summary>
		MoneyValue MarketPriceOfItemInCity (IItem item, ICityInfo currentLocation, bool selling);
		bool IsConsideredProfitableBuyingAndSellingItemAtPrice (IItem item, MoneyValue purchasePrice, MoneyValue salePrice, GenerousCriteria generousCriteria);
		ICityInfo PremiumMarketForItemFromCity (IItem item, ICityInfo purchaseCity);

		IMarket MarketForCity(ICityInfo city);

	}

}
