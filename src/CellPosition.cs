/*
 * The coordinates are public, mutable fields, so any holder can change them after construction.
 */
namespace PlainSight
{
	public class CellPosition
	{
		public int X;

		public int Y;

		/// <summary>
		/// Leaves X and Y at the int default of zero.
		/// </summary>
		public CellPosition()
		{
		}

		public CellPosition(int xp, int yp)
		{
			this.X = xp;
			this.Y = yp;
		}
	}
}
