/*
 * Holds one promotion media entry, its URL and pixel size, taken from the sub-object named by the
 * format key, and loads its sprite through Media.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;
using UnityEngine;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionMedias : JSONBasedClass
    {
        public string URL { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        private Sprite sprite;

        private string typeKey;

        public CrossPromotionMedias()
        {

        }
        /// <summary>
        /// Only this constructor sets typeKey, which Init uses to pick the sub-object. For example,
        /// with "popup" it reads json["popup"]["url"], ["width"] and ["height"].
        /// </summary>
        public CrossPromotionMedias(JSONObject json, string adsType)
        {
            typeKey = adsType;
            Init(json);
        }
        public override void Init(JSONObject json)
        {
            var adsType = json[typeKey].AsObject;
            URL = adsType["url"].AsString;
            this.Width = adsType["width"].AsInt;
            this.Height = adsType["height"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            JSONObject adsType = new JSONObject()
            {
                { "url", URL },
                { "width", Width },
                { "height", Height },
            };
            // Nests the fields under typeKey, so the output has the shape Init reads.
            json.Add(typeKey, adsType);
            return json;
        }
        
        /// <summary>
        /// Get the sprite of the promotion
        /// returns current sprite if already loaded
        /// </summary>
        public IPromise<Sprite> GetSprite()
        {
            // Once a load succeeds the sprite is kept, and later calls resolve at once without a
            // new request.
            if (this.sprite != null)
            {
                return Promise<Sprite>.Resolved(sprite);
            }
            else
                return Media.GetSprite(URL).Then(sprite =>
                {
                    this.sprite = sprite;
                    return sprite;
                });
        }
    }
}
