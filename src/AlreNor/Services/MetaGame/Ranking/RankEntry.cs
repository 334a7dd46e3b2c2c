using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame.Ranking
{
    /// <summary>
    /// A player's place in a rank: the player, the score and the position (1 is the first).
    /// </summary>
    public class RankEntry : JSONBasedClass
    {
        public User User { get; private set; }
        public int Score { get; private set; }
        public int Position { get; private set; }

        /// <summary>
        /// The name shown in the ranks: first and last name, else the slug.
        /// </summary>
        public string Name
        {
            get
            {
                var name = (User.FirstName + " " + User.LastName).Trim();
                return name.Length > 0 ? name : User.Slug;
            }
        }

        public override void Init(JSONObject json)
        {
            User = new User();
            User.Init(json["user"].AsObject);
            Score = json["score"].AsInt;
            Position = json["position"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "user", User.ToJSON() },
                { "score", Score },
                { "position", Position }
            };
        }
    }
}
