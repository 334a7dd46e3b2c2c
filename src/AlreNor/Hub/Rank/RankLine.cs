using AlreNor.Services.MetaGame.Ranking;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub.Rank
{
	/// <summary>
	/// A line of a rank: position, name and score.
	/// </summary>
	public class RankLine : MonoBehaviour
	{
		[SerializeField] private Text Position;
		[SerializeField] private Text PlayerName;
		[SerializeField] private Text Score;

		public virtual void Init(RankEntry entry, int position)
		{
			Position.text = position.ToString();
			PlayerName.text = entry.Name;
			Score.text = entry.Score.ToString();
		}
	}
}
