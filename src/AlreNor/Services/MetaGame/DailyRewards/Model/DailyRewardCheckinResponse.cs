/*
 * Models the server's check-in reply: two flags and an optional action token. Each is read only
 * when its key is present, so an absent key keeps false or null. The controller flips the flags
 * through the setters and caches the object again. ToJSON writes all three keys, so the cached
 * form parses back through Init.
 */
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using AlreNor.Services.Security;
using AlreNor.Services.DevTools;

namespace AlreNor.Services.MetaGame.DailyRewards.Model
{
	public class DailyRewardCheckinResponse : JSONBasedClass
	{
		public DailyRewardCheckinResponse()
		{
		}

		public DailyRewardCheckinResponse(JSONObject json)
		{
			Init (json);
		}

		public bool ShouldRestore { get; private set; }
		public bool ShouldClaim { get; private set; }
		public ActionToken ActionToken { get; private set; }
        
		public override void Init(JSONObject json)
		{
			if (json == null)
				return;

			if (json.Has ("should_restore"))
				ShouldRestore = json["should_restore"].AsBool;
			if (json.Has ("should_claim"))
				ShouldClaim = json["should_claim"].AsBool;

			if (json.Has ("action_token"))
				ActionToken = new ActionToken (json ["action_token"].AsObject);
		}

        public override JSONObject ToJSON()
		{  
			JSONObject json = new JSONObject ();
			json.Add ("should_restore", ShouldRestore);
			json.Add ("should_claim", ShouldClaim);
			json.Add ("action_token", ActionToken);
			return json;
		}

		public void SetShouldRestore(bool shouldRestore)
		{
			ShouldRestore = shouldRestore;
		}

		public void SetShouldClaim(bool shouldClaim)
		{
			ShouldClaim = shouldClaim;
		}
	}
}
