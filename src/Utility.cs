/*
 * Holds the game's shared helpers. One Random, created on first use, feeds every random pick: coin
 * flips, integers, points in rectangles or circles, list shuffles and crowd character types. The
 * geometry helpers turn angles into direction vectors, draw a circle outline into a texture and
 * test line segments against other segments and rectangles. The rectangle test runs the
 * segment-segment test on each of the four edges and keeps the hit nearest the start. The list
 * helpers all scan from the end backwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
	public class Utility
	{
		/// <summary>
		/// Backing field for Random. It is created on first use and then shared, so every helper
		/// draws from one sequence.
		/// </summary>
		private static Random random;

		/// <summary>
		/// Crowd types 0 to 10 in CreateCrowdCharacter are the common ones, so RandomInt(0,
		/// CommonCrowdTypeCount) never yields a royal. RoyalCrowdTypeCount spans 0 to 13, which
		/// adds King, Princess and Queen.
		/// </summary>
		public const int CommonCrowdTypeCount = 11;
		public const int RoyalCrowdTypeCount = 14;

		/// <summary>
		/// Only these three modes count as team modes; every other GameMode returns false.
		/// </summary>
		public static bool IsTeamMode(GameMode gameMode)
		{
			return gameMode == GameMode.KnightsVsNinjas ||
				gameMode == GameMode.CatchAThief ||
				gameMode == GameMode.Assassin;
		}

		public static Random Random
		{
			get
			{
				if (random == null)
				{
					random = new Random();
				}
				return random;
			}
		}

		public static bool CoinFlip
		{
			get
			{
				return Random.Next(2) == 0;
			}
		}

		// Min inclusive, Max exclusive
		public static int RandomInt(int Min, int Max)
		{
			return Random.Next(Min, Max);
		}

		/// <summary>
		/// Maps a crowd type index to a new character. Any index outside 0 to 13, negatives
		/// included, falls back to a Mage, the same as type 10.
		/// </summary>
		public static Character CreateCrowdCharacter(int type)
		{
			switch (type)
			{
				case 0:
					return new BlackMage();
				case 1:
					return new RedKnight();
				case 2:
					return new BlueKnight();
				case 3:
					return new Skeleton();
				case 4:
					return new Troll();
				case 5:
					return new LavaTroll();
				case 6:
					return new IceTroll();
				case 7:
					return new LightningTroll();
				case 8:
					return new Ogre();
				case 9:
					return new Orc();
				case 10:
					return new Mage();
				case 11:
					return new King();
				case 12:
					return new Princess();
				case 13:
					return new Queen();
				default:
					return new Mage();
			}

		}

		public static Vector2 GetRandomLocation(int MinX, int MinY, int MaxX, int MaxY)
		{
			return new Vector2(Random.Next(MinX, MaxX), Random.Next(MinY, MaxY));
		}

		public static Vector2 GetRandomLocation(Rectangle Rect)
		{
			return new Vector2(Random.Next(Rect.Left, Rect.Right), Random.Next(Rect.Top, Rect.Bottom));
		}

		public static Vector2 GetRandomLocation(Vector2 center, int radius)
		{
			double angle = Random.NextDouble() * Math.PI * 2;
			// The distance is uniform in [0, radius) rather than uniform over the area, so points
			// gather toward the center instead of spreading evenly over the disc.
			double r = Random.NextDouble() * radius;
			float x = center.X + (float)r * (float)Math.Cos(angle);
			float y = center.Y + (float)r * (float)Math.Sin(angle);
			// Coordinates are truncated toward zero, so the point lands on whole units.
			return new Vector2((int)x, (int)y);
		}

		public static Vector2 GetRandomLocation(FRect Rect)
		{
			// Float edges are cast to int before the draw; Right and Bottom stay exclusive, as in
			// the Rectangle overload.
			return new Vector2(Random.Next((int)Rect.Left, (int)Rect.Right), Random.Next((int)Rect.Top, (int)Rect.Bottom));
		}

		/// <param name="angle">in radians</param>
		public static Vector2 GetDirectionVector(float angle)
		{
			Vector2 v;
			v.Y = (float)Math.Sin(angle);
			v.X = (float)Math.Cos(angle);
			// Cos and sin already give length 1, so Normalize only evens out rounding.
			v.Normalize();
			return v;
		}

		public static float GetFacingAngle(double x1, double y1, double x2, double y2)
		{
			// Atan2 of the step from the first point to the second keeps its quadrant, and a negative
			// result is moved up by one full turn so the angle is never negative. Example: (2,0) to
			// (0,1) gives Atan2(1, -2) ≈ 2.68; equal points give 0.
			double angle = Math.Atan2(y2 - y1, x2 - x1);
			if (angle < 0)
				angle = MathHelper.TwoPi + angle;
			return (float)angle;
		}

		public static Vector2 RotateVector2(Vector2 vector, double angle)
		{
			double sin = Math.Sin(angle);
			double cos = Math.Cos(angle);
			// Standard 2D rotation. With angle π/2, the vector (1,0) becomes (0,1).
			return new Vector2(
				vector.X * (float)cos - vector.Y * (float)sin,
				 vector.Y * (float)cos + vector.X * (float)sin);
		}

		/// <summary>
		/// Find the angle from position to target in radians
		/// </summary>
		/// <param name="Position"></param>
		/// <param name="TargetPosition"></param>
		/// <returns></returns>
		public static float GetAngleBetweenPositions(Vector2 Position, Vector2 TargetPosition)
		{
			Vector2 delta = TargetPosition - Position;
			float a = (float)Math.Atan2(delta.Y, delta.X);
			// Example: a target straight up on screen gives delta (0,-1). Atan2 returns -π/2,
			// which the shift turns into 3π/2, so results lie in [0, 2π).
			if (a < 0)
			{
				a += MathHelper.TwoPi;
			}
			return a;
		}

		public static Texture2D CreateCircle(GraphicsDevice gd, int radius)
		{
			// Example with radius 4: d is 10, and the rounded x and y span 0 to 8. Shifting x by
			// one column keeps every index inside the 10x10 grid, leaving column 0 and row 9
			// unused.
			int d = radius * 2 + 2;
			Texture2D texture = new Texture2D(gd, d, d);

			Color[] data = new Color[d * d];

			// Transparent pixels for the background.
			for (int i = 0; i < data.Length; ++i) data[i] = Color.Transparent;

			// Blue pixels to form a circle.
			double step = 1f / radius;
			// A step of 1/radius radians moves about one pixel along the rim, so the outline has
			// no gaps.
			for (double angle = 0; angle < Math.PI * 2; angle += step)
			{
				int x = (int)Math.Round(radius + radius * Math.Cos(angle));
				int y = (int)Math.Round(radius + radius * Math.Sin(angle));
				data[y * d + x + 1] = Color.Blue;
			}

			texture.SetData(data);
			return texture;
		}

		/// <summary>
		/// https://stackoverflow.com/a/110570
		/// </summary>
		public static List<T> ShuffleList<T>(IList<T> toShuffle)
		{
			// Works on a copy and leaves the input unchanged. Each position i swaps with a random
			// position from i to the end, so every order is equally likely.
			List<T> o = new List<T>(toShuffle);
			int n = o.Count;
			for (int i = 0; i < n; i++)
			{
				int r = i + Random.Next(n - i);
				T t = o[r];
				o[r] = o[i];
				o[i] = t;
			}
			return o;
		}

		/// <summary>
		/// Returns whether the line segment between start and end has hit the Rectangle, and if so, the point of intersection.
		/// </summary>
		/// <param name="start">Start of the selected line</param>
		/// <param name="end">End of the selected line</param>
		/// <param name="rect">Rectangle to test for intersection</param>
		/// <param name="intersectionPoint">Output point</param>
		/// <returns>bool</returns>
		public static bool CollidesWith(Vector2 start, Vector2 end, Rectangle rect, out Vector2 intersectionPoint)
		{
			Vector2 topLeft = new Vector2(rect.Left, rect.Top);
			Vector2 topRight = new Vector2(rect.Right, rect.Top);
			Vector2 bottomLeft = new Vector2(rect.Left, rect.Bottom);
			Vector2 bottomRight = new Vector2(rect.Right, rect.Bottom);

			// Keeping only the nearest hit means a segment that crosses two edges reports the edge
			// it reaches first from start.
			float closestDistanceFromStart = float.MaxValue;
			Vector2 interPoint;
			bool rtn = false;

			// When nothing is hit, the output stays (0,0) and the method returns false.
			intersectionPoint = new Vector2(0, 0);

			if (IntersectionOfTwoLineSegments(start, end, topLeft, topRight, out interPoint))
			{
				rtn = true;
				closestDistanceFromStart = (interPoint - start).Length();
				intersectionPoint = interPoint;
			}
			// A later edge replaces the point only when it is strictly closer, so at a corner tie
			// the earlier edge's point is kept.
			if (IntersectionOfTwoLineSegments(start, end, topRight, bottomRight, out interPoint))
			{
				if ((interPoint - start).Length() < closestDistanceFromStart)
				{
					rtn = true;
					closestDistanceFromStart = (interPoint - start).Length();
					intersectionPoint = interPoint;
				}
			}
			if (IntersectionOfTwoLineSegments(start, end, bottomRight, bottomLeft, out interPoint))
			{
				if ((interPoint - start).Length() < closestDistanceFromStart)
				{
					rtn = true;
					closestDistanceFromStart = (interPoint - start).Length();
					intersectionPoint = interPoint;
				}
			}
			if (IntersectionOfTwoLineSegments(start, end, bottomLeft, topLeft, out interPoint))
			{
				if ((interPoint - start).Length() < closestDistanceFromStart)
				{
					rtn = true;
					closestDistanceFromStart = (interPoint - start).Length();
					intersectionPoint = interPoint;
				}
			}

			return rtn;
		}

		public static bool IntersectionOfTwoLineSegments(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 result)
		{
			result = Vector2.Zero;

			// Solves a + ua(b-a) = c + ub(d-c). The segments meet only when ua and ub both lie in
			// [0,1], endpoints included.
			float denominator = ((b.X - a.X) * (d.Y - c.Y)) - ((b.Y - a.Y) * (d.X - c.X));

			// A zero denominator means the lines are parallel or collinear, which is reported as
			// no hit.
			if (denominator == 0)
			{
				return false;
			}

			float ua = (((a.Y - c.Y) * (d.X - c.X)) - ((a.X - c.X) * (d.Y - c.Y))) / denominator;
			float ub = (((a.Y - c.Y) * (b.X - a.X)) - ((a.X - c.X) * (b.Y - a.Y))) / denominator;

			if (ua < 0 || ua > 1 || ub < 0 || ub > 1)
			{
				return false;
			}

			result.X = a.X + (ua * (b.X - a.X));
			result.Y = a.Y + (ua * (b.Y - a.Y));
			return true;
		}

		/// <summary>
		/// Returns whether the line segment between a and b crosses the line segment between c and d, and if so, the point of intersection.
		/// </summary>
		/// <param name="a">Start of the selected line</param>
		/// <param name="b">End of the selected line</param>
		/// <param name="c">Another point on the plane</param>
		/// <param name="d">Another point on the plane</param>
		/// <param name="intersectionPoint">Output point</param>
		/// <returns>bool</returns>
		public static bool CollidesWith(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 intersectionPoint)
		{
			// ua and ub start as the numerators of the parameters along ab and cd, and
			// denominator is their shared divisor.
			float ua = ((d.X - c.X) * (a.Y - c.Y)) - ((d.Y - c.Y) * (a.X - c.X));
			float ub = ((b.X - a.X) * (a.Y - c.Y)) - ((b.Y - a.Y) * (a.X - c.X));
			float denominator = ((d.Y - c.Y) * (b.X - a.X)) - ((d.X - c.X) * (b.Y - a.Y));

			bool rtn = false;
			intersectionPoint = new Vector2(0, 0);

			// Detect coincident lines
			if (Math.Abs(denominator) <= 0.00001f)
			{
				// A near-zero divisor means the lines are parallel. When both numerators are near
				// zero as well, the lines are collinear, and the method reports a hit at the
				// midpoint of a and b.
				if ((Math.Abs(ua) <= 0.00001f) && (Math.Abs(ub) <= 0.00001f))
				{
					rtn = true;
					intersectionPoint = (a + b) / 2;
				}
			}
			else
			{
				// After this division, ua is the position along ab (0 at a, 1 at b) and
				// ub is the position along cd.
				ua /= denominator;
				ub /= denominator;

				if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
				{
					rtn = true;
					intersectionPoint.X = a.X + (ua * (b.X - a.X));
					intersectionPoint.Y = a.Y + (ua * (b.Y - a.Y));
				}
			}
			return rtn;
		}
		public static bool CollidesWith(Rectangle r1, Rectangle r2)
		{
			return r1.Intersects(r2);
		}

		public static Vector2 QuadBezier(Vector2 pos1, Vector2 pos2, Vector2 pos3, float t)
		{
			// t=0 gives pos1 and t=1 gives pos3. At t=0.5 the result is 0.25·pos1 + 0.5·pos2 +
			// 0.25·pos3, so pos2 bends the curve without lying on it.
			return (1 - t) * (1 - t) * pos1 + 2 * t * (1 - t) * pos2 + t * t * pos3;
		}

		/// <summary>
		/// Utility to remove all items from a list that match a predicate.
		/// </summary>
		public static void RemoveAll<T>(List<T> list, Predicate<T> predicate)
		{
			// Walking backwards means RemoveAt never shifts an item that has not been checked yet.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i]))
				{
					list.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Utility to determing if any items in a list match a predicate.
		/// </summary>
		public static bool Exists<T>(List<T> list, Predicate<T> predicate)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Utility to find an item in a list that matches a predicate.
		/// </summary>
		public static T Find<T>(List<T> list, Predicate<T> predicate)
		{
			// Because the scan runs backwards, the match nearest the end wins when several items
			// match; default(T) is returned when none does.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (predicate(list[i]))
				{
					return list[i];
				}
			}
			return default(T);
		}

		public static Vector2 GetRandomLocationExcludingRectangle(FRect BigRectangle, FRect SmallRectangle)
		{
			Vector2 location = GetRandomLocation(BigRectangle);

			// Only when the first pick lands inside the small rectangle is one coordinate redrawn,
			// into the strip between the two rectangles on a random side; the other coordinate is
			// kept. Example: big 0..100, small 40..60, pick (50,50), side 1: X becomes 60 +
			// Next(40), which is 60 to 99, and Y stays 50.
			if (SmallRectangle.Contains(location))
			{
				int side = Random.Next(4);
				if (side == 0)
				{
					location.X = BigRectangle.Left + Random.Next((int)(SmallRectangle.Left - BigRectangle.Left));
				}
				if (side == 1)
				{
					location.X = SmallRectangle.Right + Random.Next((int)(BigRectangle.Right - SmallRectangle.Right));
				}
				if (side == 2)
				{
					location.Y = BigRectangle.Top + Random.Next((int)(SmallRectangle.Top - BigRectangle.Top));
				}
				if (side == 3)
				{
					location.Y = SmallRectangle.Bottom + Random.Next((int)(BigRectangle.Bottom - SmallRectangle.Bottom));
				}
			}

			return location;
		}
	}
}
