using AlreNor.Services.MetaGame.Ranking;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Hub.Rank
{
	/// <summary>
	/// A step of the podium (the first three): a rank line with the player's picture, when there is one.
	/// </summary>
	public class PodiumElement : RankLine
	{
		[SerializeField] private Image Picture;

		public override void Init(RankEntry entry, int position)
		{
			base.Init(entry, position);
			if (entry.User.Image == null) return;
			entry.User.ProfilePicture.ThenInMainThread(sprite =>
			{
				if (!this) return;
				Picture.sprite = sprite;
			});
		}
	}
}
