/*
 * Draws the live leaderboard once per frame. Each Draw call stamps score changes, rebuilds Ordered
 * by score with the earlier-reached score first on ties, eases each row's Y toward its slot and
 * draws shadowed "name: score" rows. When the leader has scored, the leader's row pulses in size.
 * The per-player dictionaries persist between calls and entries are never removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight;

// Keeps the leaderboard ordering and row motion stable between frames, so a
// score change reads as an exchange of two rows rather than a flicker.
internal class LiveScoreboard
{
	private const float RowScale = 0.65f;

	private const float RowSpacing = 30f;

	private const float OriginX = 24f;

	private const float CenterY = 360f;

	// exponential approach to the slot, ~95% there after a quarter second
	private const float SlideSpeed = 12f;

	/// <summary>
	/// Rebuilt on every Draw call; index 0 is drawn at the top.
	/// </summary>
	private readonly List<Player> Ordered = new List<Player>();

	/// <summary>
	/// Y drawn last frame. A player without an entry snaps straight to its slot on the first frame.
	/// </summary>
	private readonly Dictionary<Player, float> RowY = new Dictionary<Player, float>();

	// when each player's score last changed, for the stable tie-break
	private readonly Dictionary<Player, float> ScoreReachedAt = new Dictionary<Player, float>();

	/// <summary>
	/// Last seen score, used to detect a change.
	/// </summary>
	private readonly Dictionary<Player, int> LastScore = new Dictionary<Player, int>();

	public void Draw(SpriteBatch sb, SpriteFont font, List<Player> players, GameTime gameTime)
	{
		float now = (float)gameTime.TotalGameTime.TotalSeconds;
		// Must run before sorting, because OutRanks reads ScoreReachedAt for every player and
		// would throw on a missing key.
		StampScoreChanges(players, now);
		SortByScore(players);
		// Fraction of the remaining gap covered this frame, independent of frame rate. At 60 fps
		// it is 1 - e^-0.2, about 0.18.
		float slide = 1f - (float)Math.Exp(-SlideSpeed * gameTime.ElapsedGameTime.TotalSeconds);
		// Ranges from 0 to 2, so the leader's row grows by up to 4 percent.
		float pulse = (float)Math.Sin(now * 6f) + 1f;
		bool leaderHasScored = Ordered.Count > 0 && ScoreOf(Ordered[0]) > 0;
		// Centers the block on y 360. With four players, top is 360 - 3*30/2 = 315, giving rows at
		// 315, 345, 375 and 405.
		float top = CenterY - (Ordered.Count - 1) * RowSpacing / 2f;
		for (int i = 0; i < Ordered.Count; i++)
		{
			Player player = Ordered[i];
			float targetY = top + i * RowSpacing;
			if (RowY.TryGetValue(player, out var y))
			{
				y += (targetY - y) * slide;
			}
			else
			{
				y = targetY;
			}
			RowY[player] = y;
			float scale = RowScale;
			if (i == 0 && leaderHasScored)
			{
				scale *= 1f + pulse * 0.02f;
			}
			string text = player.PlayerName + ": " + ScoreOf(player);
			// Vertical middle origin, so y marks the center of the line.
			Vector2 origin = new Vector2(0f, font.LineSpacing / 2f);
			Vector2 position = new Vector2(OriginX, y);
			sb.DrawString(font, text, position + new Vector2(2f, 2f), Color.Black, 0f, origin, scale, SpriteEffects.None, 0f);
			sb.DrawString(font, text, position, player.PlayerColor, 0f, origin, scale, SpriteEffects.None, 0f);
		}
	}

	private void StampScoreChanges(List<Player> players, float now)
	{
		foreach (Player player in players)
		{
			// A first sighting counts as a change, which gives every player a timestamp.
			if (!LastScore.TryGetValue(player, out var value) || value != ScoreOf(player))
			{
				LastScore[player] = ScoreOf(player);
				ScoreReachedAt[player] = now;
			}
		}
	}

	/// <summary>
	/// Insertion sort that walks back from the end while the new player outranks the one before it.
	/// A player that fails to outrank stays behind, so full ties keep input order.
	/// </summary>
	private void SortByScore(List<Player> players)
	{
		Ordered.Clear();
		foreach (Player player in players)
		{
			int index = Ordered.Count;
			while (index > 0 && OutRanks(player, Ordered[index - 1]))
			{
				index--;
			}
			Ordered.Insert(index, player);
		}
	}

	private bool OutRanks(Player a, Player b)
	{
		int scoreA = ScoreOf(a);
		int scoreB = ScoreOf(b);
		if (scoreA != scoreB)
		{
			return scoreA > scoreB;
		}
		// Equal scores put the earlier arrival first: if both have 3 and A reached it at 10 s
		// while B did at 12 s, A sits above B.
		return ScoreReachedAt[a] < ScoreReachedAt[b];
	}

	private static int ScoreOf(Player p)
	{
		// A player without a character counts as 0.
		if (p.PlayerCharacter == null)
		{
			return 0;
		}
		return p.PlayerCharacter.Score;
	}
}
