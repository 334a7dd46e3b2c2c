/*
 * Describes one API call as a route, optional JSON parameters and a flag for using the app slug,
 * and converts to and from JSON.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Request
{
	public class APIRequest : JSONBasedClass
	{
		public APIRequest() { }
		public APIRequest(string route, JSONObject parameters = null, bool useAppSlug = true)
		{
			Route = route;
			Parameters = parameters;
			UseAppSlug = useAppSlug;
		}

		public string Route
		{
			get; private set;
		}
		public JSONObject Parameters
		{
			get; private set;
		}
		/// <summary>
		/// Derived from the route on every read and never serialized. Any route that contains
		/// 'admin' or 'master' anywhere, such as 'users/masterlist', counts.
		/// </summary>
		public bool UseAdmin
		{
			get	{
				return Route.Contains("admin") || Route.Contains("master");
			}
		}
		public bool UseAppSlug { get; private set; }
		public override void Init(JSONObject json)
		{
			// A null JSON object leaves the current values unchanged.
			if (json == null) return;
			Route = json["route"].AsString;
			Parameters = json["parameters"].AsObject;
			UseAppSlug = json["useAppSlug"].AsBool;
		}
		public override JSONObject ToJSON()
		{
			JSONObject json = new JSONObject();
			json.Add("route", Route);
			json.Add("parameters", Parameters);
			json.Add("useAppSlug", UseAppSlug);
			return json;
		}

	}
}
