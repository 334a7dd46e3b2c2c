// Stand-in for the studio's game server: cross-promotion routes (a promoted app per format, the studio's other apps, click and impression tracking) over Data/cross_promotion.json; its medias are served under /media/crosspromo/. Not the real backend.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class State
	{
		// Tracked clicks and impressions: {kind, app, format, platform, site_id, advertising_id, remote_click_id}.
		public List<JsonObject> CrossPromotionEvents { get; } = new List<JsonObject>();
	}

	public partial class BackendServer
	{
		// What a video media serves here: nothing plays it.
		static readonly byte[] StandInVideo = Encoding.ASCII.GetBytes("stand-in video");

		partial void RegisterCrossPromotionRoutes()
		{
			foreach (JsonObject app in PromotedApps())
			{
				State.Media["crosspromo/" + app["slug"] + "_icon.png"] = BlankPng;
				foreach (KeyValuePair<string, JsonNode> media in app["medias"].AsObject())
					State.Media[MediaName(app, media.Key)] = media.Value["video"] != null ? StandInVideo : BlankPng;
			}

			Route("/public/cross_promotion/get", PromotionOfFormat);
			Route("/public/application/get/others", OtherApplications);
			Route("/public/cross_promotion/click", r => new JsonObject { ["url"] = (string)Track("click", r)["stores"][r.Require("platform")] });
			Route("/public/cross_promotion/impression", r => { Track("impression", r); return new JsonObject(); });
		}

		IEnumerable<JsonObject> PromotedApps()
		{
			return ReadData("cross_promotion.json")["applications"].AsArray().Select(a => a.AsObject());
		}

		static string MediaName(JsonObject app, string format)
		{
			return "crosspromo/" + app["slug"] + "_" + format + (app["medias"][format]["video"] != null ? ".mp4" : ".png");
		}

		// {application}: of the other apps that have the format, the one shown the fewest times in it.
		JsonObject PromotionOfFormat(Request r)
		{
			string format = r.Require("format");
			string platform = r["platform"] ?? "android";
			JsonObject app = PromotedApps()
				.Where(a => (string)a["slug"] != r.Slug && a["medias"][format] != null)
				.OrderBy(a => State.CrossPromotionEvents.Count(e => (string)e["kind"] == "impression" && (string)e["format"] == format && (string)e["app"] == (string)a["slug"]))
				.FirstOrDefault();
			if (app == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "No promotion for " + format);
			return new JsonObject { ["application"] = Promotion(r, app, new[] { format }, new[] { platform }, format) };
		}

		// {applications}: the apps of the organization (the caller's when none is given), the caller left out; their links are tracked as format "apps".
		JsonObject OtherApplications(Request r)
		{
			string orgSlug = r["orgSlug"] ?? (string)FindApplication(r)["organization"]["slug"];
			JsonObject[] apps = PromotedApps()
				.Where(a => (string)a["organization"]["slug"] == orgSlug && (string)a["slug"] != r.Slug)
				.Select(a => Promotion(r, a, a["medias"].AsObject().Select(m => m.Key).ToArray(), a["stores"].AsObject().Select(s => s.Key).ToArray(), "apps"))
				.ToArray();
			return new JsonObject { ["applications"] = new JsonArray(apps) };
		}

		// The app as the client reads it; medias, links and tracking links point at this server.
		static JsonObject Promotion(Request r, JsonObject app, string[] formats, string[] platforms, string trackedFormat)
		{
			string slug = (string)app["slug"];
			JsonObject medias = new JsonObject();
			foreach (string format in formats)
			{
				JsonNode media = app["medias"][format];
				medias[format] = new JsonObject { ["url"] = r.BaseUrl + "media/" + MediaName(app, format), ["width"] = media["width"].DeepClone(), ["height"] = media["height"].DeepClone() };
			}
			JsonObject links = new JsonObject();
			JsonObject impressions = new JsonObject();
			foreach (string platform in platforms)
			{
				string query = "?app=" + slug + "&format=" + trackedFormat + "&platform=" + platform;
				links[platform] = r.BaseUrl + r.Slug + "/public/cross_promotion/click" + query;
				impressions[platform] = r.BaseUrl + r.Slug + "/public/cross_promotion/impression" + query;
			}
			return new JsonObject
			{
				["name"] = app["name"].DeepClone(),
				["slug"] = slug,
				["androidAppId"] = app["androidAppId"].DeepClone(),
				["iosAppId"] = app["iosAppId"].DeepClone(),
				["icon_url"] = r.BaseUrl + "media/crosspromo/" + slug + "_icon.png",
				["organization"] = app["organization"].DeepClone(),
				["cross_promotion"] = new JsonObject { ["medias"] = medias, ["links"] = links, ["impression_tracking_links"] = impressions }
			};
		}

		// Records a click or an impression of a promoted app; the app's record.
		JsonObject Track(string kind, Request r)
		{
			string slug = r.Require("app");
			JsonObject app = PromotedApps().FirstOrDefault(a => (string)a["slug"] == slug);
			if (app == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown application " + slug);
			JsonObject record = new JsonObject { ["kind"] = kind, ["app"] = slug };
			foreach (string key in new[] { "format", "platform", "site_id", "advertising_id", "remote_click_id" })
				record[key] = r[key];
			State.CrossPromotionEvents.Add(record);
			return app;
		}
	}
}
