using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public static class Extensions
    {
        // The centre of the texture, for use as a draw origin.
        public static Vector2 MidPoint(this Texture2D texture)
        {
            return new Vector2(texture.Width / 2f, texture.Height / 2f);
        }

        // The next node, wrapping from the last to the first.
        public static LinkedListNode<T> NextOrFirst<T>(this LinkedListNode<T> node)
        {
            return node.Next ?? node.List.First;
        }

        // The previous node, wrapping from the first to the last.
        public static LinkedListNode<T> PreviousOrLast<T>(this LinkedListNode<T> node)
        {
            return node.Previous ?? node.List.Last;
        }
    }
}
