/*
 * Holds an organization's name, slug, icon and application list, converted to and from JSON, plus
 * a controller that creates organizations on the backend. After a successful create, the
 * controller drops the cached member application and organization lists and returns an
 * Organization built from the request parameters.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;
using RSG;

namespace AlreNor.Services.GamingCloud
{
    public class Organization : JSONBasedClass
    {
        public Organization() { }

        public string Name { get; private set; }
        public string Slug { get; private set; }
        public string IconURL { get; private set; }

        public List<Application> Applications { get; private set; }

        public override void Init(JSONObject json)
        {
            if (json == null) json = new JSONObject();
            // Adds an empty array when the key is absent, so ConvertIntoList always receives an
            // array; this changes the caller's JSON object.
            if (json["applications"] == null) json["applications"] = new JSONArray();

            Name = json["name"];
            Slug = json["slug"];
            IconURL = json["icon_url"];

            Applications = json["applications"].AsArray.ConvertIntoList<Application>();
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            json.Add("name", Name);
            json.Add("slug", Slug);
            json.Add("icon_url", IconURL);
            json.Add("applications", Applications.ConvertIntoJSONArray());
            return json;
        }

        public override string GetPageIndex(string pageIndexKey = "")
        {
            return Slug;
        }
    }

    public static class OrganizationController
    {
        public static IPromise<Organization> Create(string name, string slug)
        {
            var param = new JSONObject()
            {
                { "name", name },
                { "slug", slug }
            };

            return RequestHandler.PostAsAdmin("/admin/organization/create", param)
                .Then((response) =>
                {
                    // Forces the next member listing to refetch and include the new organization.
                    DataCache.RemoveOne("MEMBER_APPLICATIONS");
                    DataCache.RemoveOne("MEMBER_ORGANIZATIONS");
                    var organization = new Organization();
                    // Built from the sent name and slug, not the response body, so Applications is
                    // empty; Init also adds an empty applications array to param.
                    organization.Init(param);
                    return organization;
                }
            );
        }
    }
}
