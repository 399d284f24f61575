/*
 * Works out where a line of labels sits on a 1280-wide screen and draws each label or glyph with a
 * drop shadow. Width adds LabelOffsetX to the measured text, and Left, Center and Right place that
 * width against the margin or the middle of the screen. Each draw call puts down a black copy at
 * ShadowOffset first, then the coloured one over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // The shared geometry of the bottom button lines, and their shadowed labels and glyphs.
    public static class PromptBar
    {
        public const float ScreenWidth = 1280f;

        public const float Margin = 75f;
        public const float LabelOffsetX = 75f;
        public const float LabelOffsetY = 10f;

        // How far the drop shadow falls, in pixels at the draw resolution.
        public static readonly Vector2 ShadowOffset = new Vector2(2, 2);

        public static float Width(SpriteFont font, string label)
        {
            // For example, text that measures 200 wide gives 75 + 200 = 275.
            return LabelOffsetX + font.MeasureString(label).X;
        }

        public static float Left
        {
            get { return Margin; }
        }

        public static float Center(SpriteFont font, string label)
        {
            return CenterOf(Width(font, label));
        }

        public static float Right(SpriteFont font, string label)
        {
            return RightOf(Width(font, label));
        }

        public static float CenterOf(float width)
        {
            // A width of 275 gives (1280 - 275) / 2 = 502.5.
            return (ScreenWidth - width) / 2f;
        }

        public static float RightOf(float width)
        {
            // A width of 275 gives 1280 - 75 - 275 = 930.
            return ScreenWidth - Margin - width;
        }

        // One drawing, from one picture, so the glyph's shadow is exactly its shape.
        public static void DrawGlyph(SpriteBatch sb, Texture2D glyph, Vector2 position, Color tint)
        {
            // The shadow's alpha follows the tint's, so a faded glyph has an equally faded shadow.
            sb.Draw(glyph, position + ShadowOffset, Color.Black * (tint.A / 255f));
            sb.Draw(glyph, position, tint);
        }

        public static void DrawLabel(SpriteBatch sb, SpriteFont font, string label, Vector2 position, Color color)
        {
            DrawLabel(sb, font, label, position, color, 1f);
        }

        public static void DrawLabel(SpriteBatch sb, SpriteFont font, string label, Vector2 position, Color color, float scale)
        {
            // The origin is added back to the position, so at scale 1 the text's top-left stays at
            // the position. Any other scale grows or shrinks the text around its vertical middle.
            Vector2 textOrigin = new Vector2(0, font.LineSpacing / 2f);
            Vector2 center = position + textOrigin;

            sb.DrawString(font, label, center + ShadowOffset, Color.Black * (color.A / 255f), 0, textOrigin, scale, SpriteEffects.None, 0);
            sb.DrawString(font, label, center, color, 0, textOrigin, scale, SpriteEffects.None, 0);
        }
    }
}
