/*
 * Models player profiles kept as JSON. User holds the public fields, and SelfUser adds the
 * signed-in player's mail, anonymity flag and two timestamps. UserGender gives the numeric codes
 * that Gender holds. Init and ToJSON use the same keys, so ToJSON output can be fed back into
 * Init.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame
{
    public static class UserGender
    {
        /// <summary>
        /// Gender is read with AsInt, so any other number matches neither constant.
        /// </summary>
        public const int MALE = 1;
        public const int FEMALE = 2;
    }

    /// <summary>
    /// A player's public profile.
    /// </summary>
    public class User : JSONBasedClass
    {
        public string Id { get; protected set; }
        public string Slug { get; protected set; }
        public string Username { get; protected set; }
        public string FirstName { get; protected set; }
        public string LastName { get; protected set; }
        public int Gender { get; protected set; }
        public string Birthdate { get; protected set; }
        public string Image { get; protected set; }

        public IPromise<Sprite> ProfilePicture
        {
            // Each read calls Media.DownloadProfilePicture again and returns a new promise.
            get { return Media.DownloadProfilePicture(Image); }
        }

        public override void Init(JSONObject json)
        {
            Id = json["id"];
            Slug = json["slug"];
            Username = json["username"];
            FirstName = json["firstname"];
            LastName = json["lastname"];
            Gender = json["gender"].AsInt;
            Birthdate = json["birthdate"];
            Image = json["image"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "id", Id },
                { "slug", Slug },
                { "username", Username },
                { "firstname", FirstName },
                { "lastname", LastName },
                { "gender", Gender },
                { "birthdate", Birthdate },
                { "image", Image }
            };
        }
    }

    /// <summary>
    /// The signed-in player's own profile.
    /// </summary>
    public class SelfUser : User
    {
        public string Mail { get; private set; }
        public bool IsAnonymous { get; private set; }
        /// <summary>
        /// Until Init runs, both dates hold the Unix epoch in local time, the same value a
        /// timestamp of 0 gives.
        /// </summary>
        public DateTime LastCheckin { get; private set; } = DateTimeOffset.FromUnixTimeMilliseconds(0).LocalDateTime;
        public DateTime DailyRewardStrikeStart { get; private set; } = DateTimeOffset.FromUnixTimeMilliseconds(0).LocalDateTime;

        public override void Init(JSONObject json)
        {
            base.Init(json);
            Mail = json["mail"];
            IsAnonymous = json["is_anonymous"].AsBool;
            // The JSON holds Unix milliseconds, converted here to local time. For example, 0
            // becomes the epoch shifted by the machine's offset.
            LastCheckin = DateTimeOffset.FromUnixTimeMilliseconds(json["last_checkin"].AsLong).LocalDateTime;
            DailyRewardStrikeStart = DateTimeOffset.FromUnixTimeMilliseconds(json["daily_reward_strike_start"].AsLong).LocalDateTime;
        }

        public override JSONObject ToJSON()
        {
            return base.ToJSON()
                .Add("mail", Mail)
                .Add("is_anonymous", IsAnonymous)
                .Add("last_checkin", new DateTimeOffset(LastCheckin).ToUnixTimeMilliseconds())
                .Add("daily_reward_strike_start", new DateTimeOffset(DailyRewardStrikeStart).ToUnixTimeMilliseconds());
        }
    }
}
