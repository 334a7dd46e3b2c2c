/*
 * Wraps one reward slot whose single JSON object supplies the shop product reference, an optional
 * action token and a state string. Init and ToJSON use the same four state strings. ToJSON builds
 * on the product's own JSON, so its output parses back through Init. The controller overwrites
 * State through SetState after loading.
 */
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Services.Security;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.DevTools;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{ 
	public class DailyRewardProduct : JSONBasedClass
	{
		public DailyRewardProduct()
		{
		}

		public DailyRewardProduct(JSONObject json)
		{
            Init (json);
		}

		public ShopProductRef Product { get; private set; }
		public ActionToken ActionToken { get; private set; }
		public STATE State { get; private set; }

		/// <summary>
		/// CLAIMABLE is the first member, so a new instance whose JSON has no "state" key, or an
		/// unknown value, keeps CLAIMABLE.
		/// </summary>
		public enum STATE
		{
			CLAIMABLE,
			CLAIMED, 
			UNAVAILABLE,
			MISSED
		}

		public override void Init(JSONObject json)
		{
			if (json == null)
				return;

			Product = new ShopProductRef (json.AsObject);

			if (json.Has ("action_token"))
				ActionToken = new ActionToken (json ["action_token"].AsObject);

			if (json.Has ("state"))
			{
				if (json ["state"] == "claimable")
					State = STATE.CLAIMABLE;
				if (json ["state"] == "claimed")
					State = STATE.CLAIMED;
				if (json ["state"] == "unavailable")
					State = STATE.UNAVAILABLE;
				if (json ["state"] == "missed")
					State = STATE.MISSED;
			}
		}

		public override JSONObject ToJSON()
		{
			JSONObject json = Product.ToJSON();

			if (ActionToken != null)
				json ["action_token"] = ActionToken.ToJSON ();
			if (State == STATE.CLAIMABLE)
				json ["state"] = "claimable";
			if (State == STATE.CLAIMED)
				json ["state"] = "claimed";
			if (State == STATE.UNAVAILABLE)
				json ["state"] = "unavailable";
			if (State == STATE.MISSED)
				json ["state"] = "missed";

			return json;
		}

		public void SetState(STATE state)
		{
			State = state;
		}

		/// <summary>
		/// This tests the token rather than State, the same rule GetList uses to set CLAIMABLE.
		/// </summary>
		public bool IsClaimable()
		{
			return ActionToken != null;
		}
	}
}
