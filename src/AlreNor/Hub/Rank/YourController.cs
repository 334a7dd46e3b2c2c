using AlreNor.Services.MetaGame.Ranking;
using UnityEngine;

namespace AlreNor.Hub.Rank
{
	/// <summary>
	/// The signed-in player's own line under a rank.
	/// </summary>
	public class YourController : MonoBehaviour
	{
		[SerializeField] private RankLine Line;

		public void Init(RankResponse response)
		{
			Line.Init(response.Mine, response.Mine.Position);
		}
	}
}
