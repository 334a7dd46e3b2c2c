/*
 * Models the reply to a daily reward reset: a list of shop products and an action token. Unlike
 * the check-in model, Init reads both keys without checking that they exist. The controller's
 * Reset replaces Products through SetProducts with the list returned by
 * ShopController.UpdateProducts.
 */
using System.Collections.Generic;

using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.Security;
using AlreNor.Services.DevTools;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyRewardResetResponse : JSONBasedClass
	{
		public DailyRewardResetResponse()
		{
		}

		public DailyRewardResetResponse(JSONObject json)
		{
			Init (json);
		}

		public List<ShopProduct> Products { get; private set; }
		public ActionToken ActionToken { get; private set; }
        
        public override void Init(JSONObject json)
		{
			if (json == null)
				return;

			Products = json ["products"].AsArray.ConvertIntoList<ShopProduct> ();
			ActionToken = new ActionToken (json ["action_token"].AsObject);
		}

        public override JSONObject ToJSON()
		{  
			JSONObject json = new JSONObject ();
			json.Add ("products", Products.ConvertIntoJSONArray ());
			json.Add ("action_token", ActionToken);
			return json;
		}

		public void SetProducts(List<ShopProduct> products)
		{
			Products = products;
		}
	}
}
