/*
 * Holds a promoted app's organization name and slug, read from and written to the same two JSON
 * keys; CrossPromotionModel builds it from a promotion's organization object.
 */
using AlreNor.Libs.JSON;


namespace AlreNor.Services.MetaGame.CrossPromotion
{
    public class CrossPromotionOrganization:JSONBasedClass
    {
        public CrossPromotionOrganization()
        {
        }
        public CrossPromotionOrganization(JSONObject json)
        {
            Init(json);
        }
        public string Name { get; private set; }
        public string Slug { get; private set; }

        public override void Init(JSONObject json)
        {
            Name = json["name"].AsString;
            Slug = json["slug"].AsString;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject()
            {
                { "name", Name },
                { "slug", Slug }
            };
        }
    }
}
