using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	// The price of restoring a missed daily reward strike in one currency (a value of DailyReward.RestorePrice).
	public class DailyRewardRestorePriceSingleInfos : JSONBasedClass
	{
		public DailyRewardRestorePriceSingleInfos()
		{
		}

		public int Price { get; private set; }

		public override void Init(JSONObject json)
		{
			if (json == null)
				return;

			Price = json ["price"].AsInt;
		}

		public override JSONObject ToJSON()
		{
			JSONObject json = new JSONObject ();
			json.Add ("price", Price);
			return json;
		}
	}
}
