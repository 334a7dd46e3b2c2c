/*
 * Holds reward definitions and restore prices per currency parsed from JSON. Init reads the
 * "rewards" array and the "restore_price" object, and ToJSON writes them back under the same keys.
 * GetSingleRestorePrice maps a CURRENCY value to one of those price keys.
 */
using System.Collections.Generic;

using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.DevTools;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyReward : JSONBasedClass
	{
		public DailyReward()
		{
		}

		public DailyReward(JSONObject json)
		{
			Init (json);
		}

		public List<ShopProductRef> Rewards { get; private set; }
		public Dictionary<string, DailyRewardRestorePriceSingleInfos> RestorePrice { get; private set; }

		public override void Init(JSONObject json)
		{
			// A null json leaves both properties as they were, which is null on a new instance.
			if (json == null)
				return;
 
			Rewards = json ["rewards"].AsArray.ConvertIntoList<ShopProductRef> ();
			RestorePrice = json ["restore_price"].AsObject.ConvertIntoDictionary<DailyRewardRestorePriceSingleInfos> ();
		}

        public override JSONObject ToJSON()
		{  
			JSONObject json = new JSONObject ();
			json.Add ("rewards", Rewards.ConvertIntoJSONArray ());
			json.Add ("restore_price", RestorePrice.ConvertToJSON ());
			return json;
		}

		/// <summary>
		/// CURRENCY values without a case fall back to the "soft_currency" price. A key absent from
		/// the parsed object makes the dictionary indexer throw KeyNotFoundException.
		/// </summary>
		public DailyRewardRestorePriceSingleInfos GetSingleRestorePrice(AlreNor.Services.MetaGame.Shop.CURRENCY currency)
		{
			switch (currency) {
			case AlreNor.Services.MetaGame.Shop.CURRENCY.IAP:
				return RestorePrice ["iap"];
			case AlreNor.Services.MetaGame.Shop.CURRENCY.PREMIUM:
				return RestorePrice ["premium_currency"];
			case AlreNor.Services.MetaGame.Shop.CURRENCY.SOFT:
				return RestorePrice ["soft_currency"]; 
			case AlreNor.Services.MetaGame.Shop.CURRENCY.COINS:
				return RestorePrice ["coins"];
			}

			return RestorePrice ["soft_currency"];
		}
	}
}
