/*
 * Describes one promoted application: names and store ids, organization, click and
 * impression-tracking links, icon URL and format-specific media. InitWithCheck fills it from the
 * backend's application object and reports whether the required parts were present. GetIcon loads
 * and caches the icon sprite.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.GamingCloud;
using RSG;
using UnityEngine;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionModel : JSONBasedClass
    {
        public CrossPromotionModel()
        {
        }

        /// <summary>
        /// IsVideo and AdsType are set only here; AdsType is the format key CrossPromotionMedias
        /// uses to find its media.
        /// </summary>
        public CrossPromotionModel(bool isVideo, string adsType)
        {
            IsVideo = isVideo;
            AdsType = adsType;
        }

        public string Name { get; private set; }
        public string Slug { get; private set; }
        public string iOSAppId { get; private set; }
        public string AndroidAppId { get; private set; }
        public CrossPromotionOrganization Organization { get; private set; }
        public CrossPlaterformLinks Links { get; private set; }
        public CrossPlaterformLinks ImpressionTrackingLinks { get; private set; }
        public CrossPromotionMedias PromotionMedia { get; private set; }

        public bool IsVideo { get; private set; }
        public string AdsType { get; private set; }
        public string IconURL { get; private set; }

        /// <summary>
        /// Check if the promotion has missing fields
        /// return true if no fields are missing
        /// </summary>
        public bool InitWithCheck(JSONObject json)
        {
            Name = json["name"].AsString;
            this.Slug = json["slug"].AsString;
            this.AndroidAppId = json["androidAppId"].AsString;
            this.iOSAppId = json["iosAppId"].AsString;
            if (!json.Has("icon_url"))
            {
                return false;
            }
            IconURL = json["icon_url"].AsString;

            // The organization object is read here but only turned into a
            // CrossPromotionOrganization after the earlier checks pass.
            var orga = json["organization"].AsObject;
            if (!json.Has("cross_promotion"))
            {
                return false;
            }
            var crossPromo = json["cross_promotion"].AsObject;

            if (!crossPromo.Has("links"))
            {
                return false;
            }

            var medias = crossPromo["medias"].AsObject;
            var links = crossPromo["links"].AsObject;
            var impressionTrackingLinks = crossPromo["impression_tracking_links"].AsObject;
            this.Organization = new CrossPromotionOrganization(orga);
            this.Links = new CrossPlaterformLinks(links);
            this.ImpressionTrackingLinks = new CrossPlaterformLinks(impressionTrackingLinks);
            // Without an AdsType, as after the default constructor, PromotionMedia stays null.
            if (AdsType != null)
                this.PromotionMedia = new CrossPromotionMedias(medias, AdsType);

            // GetURL also generates a new click id on each call; here its result is only tested
            // for null.
            if (Links.GetURL() == null)
            {
                return false;
            }

            return true;
        }
        public override void Init(JSONObject json)
        {
            InitWithCheck(json);
        }

        /// <summary>
        /// Needs Organization, PromotionMedia, Links and ImpressionTrackingLinks set, as after a
        /// full InitWithCheck with AdsType given. It writes only those parts, nested under
        /// application and cross_promotion.
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            JSONObject app = new JSONObject();
            JSONObject orgaJson = Organization.ToJSON();
            JSONObject crossPromoJS = new JSONObject();
            JSONObject mediasJson = PromotionMedia.ToJSON();
            JSONObject linkJson = Links.ToJSON();
            JSONObject impressionTrackingLinksJson = ImpressionTrackingLinks.ToJSON();

            crossPromoJS.Add("medias", mediasJson);
            crossPromoJS.Add("links", linkJson);
            crossPromoJS.Add("impression_tracking_links", impressionTrackingLinksJson);

            app.Add("organization", orgaJson);
            app.Add("cross_promotion", crossPromoJS);
            json.Add("application", app);

            return json;
        }

        public Sprite Sprite { get; private set; }
        /// <summary>
        /// Loads the icon from IconURL on the first call and keeps it in Sprite for later calls.
        /// </summary>
        public IPromise<Sprite> GetIcon()
        {
            if (Sprite != null)
            {
                return Promise<Sprite>.Resolved(Sprite);
            }
            else
                return Media.GetSprite(IconURL).Then(sprite =>
                {
                    Sprite = sprite;
                    return sprite;
                });
        }
    }
}
