using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // How the instruction pages lay their blocks out, one place so that they all agree.
    //
    // Each block is self-centred: its width is the widest of its own lines. Glyphs are 64 pixels
    // wide and sit one LabelGap to the right of their block's widest label.
    public static class InstructionLayout
    {
        public const float GlyphSize = 64;
        public const float LabelGap = 14;
        public const float OrGap = 14;
        public const float GlyphGap = 6;
        public const float OrScale = 0.5f;
        public const float FootnoteScale = 0.6f;
        public const float FootnoteY = 660;

        // One line at the foot of a page, centred.
        public static void DrawFootnote(SpriteBatch sb, SpriteFont font, string text)
        {
            DrawCentered(sb, font, text, 640f, FootnoteY, Color.Yellow, FootnoteScale);
        }

        // One line of caption, centred on a column.
        public static void DrawCentered(SpriteBatch sb, SpriteFont font, string text, float centerX, float y, Color color)
        {
            DrawCentered(sb, font, text, centerX, y, color, 1f);
        }

        public static void DrawCentered(SpriteBatch sb, SpriteFont font, string text, float centerX, float y, Color color, float scale)
        {
            float left = centerX - font.MeasureString(text).X * scale / 2f;
            PromptBar.DrawLabel(sb, font, text, new Vector2(left, y), color, scale);
        }

        public static float BlockWidth(SpriteFont font, string[] lines)
        {
            float width = 0;
            foreach (string line in lines)
            {
                width = MathHelper.Max(width, font.MeasureString(line).X);
            }
            return width;
        }

        public static float BlockWidthWithGlyph(SpriteFont font, string[] lines)
        {
            return GlyphSize + LabelGap + BlockWidth(font, lines);
        }

        // The left edge of a glyph that follows its labels: the labels' left edge plus the width
        // of the widest of them plus the gap.
        public static float GlyphColumn(SpriteFont font, float x, params string[] labels)
        {
            return x + BlockWidth(font, labels) + LabelGap;
        }

        public static void DrawLines(SpriteBatch sb, SpriteFont font, string[] lines, float x, float y, float spacing, Color color)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                PromptBar.DrawLabel(sb, font, lines[i], new Vector2(x, y + i * spacing), color);
            }
        }

        // Several lines centred as a block on a point.
        public static void DrawCenteredLines(SpriteBatch sb, SpriteFont font, string[] lines, float centerX, float centerY, float spacing, Color color)
        {
            float top = centerY - (lines.Length - 1) * spacing / 2f;
            for (int i = 0; i < lines.Length; i++)
            {
                DrawCentered(sb, font, lines[i], centerX, top + i * spacing, color);
            }
        }

        public static void DrawLinesFromTop(SpriteBatch sb, SpriteFont font, string[] lines, float centerX, float topY, float spacing, Color color)
        {
            DrawCenteredLines(sb, font, lines, centerX, TopToCenter(lines, topY, spacing), spacing, color);
        }

        public static void DrawLinesFromTopWithGlyph(SpriteBatch sb, SpriteFont font, string[] lines, Texture2D glyph, float centerX, float topY, float spacing, Color color)
        {
            DrawCenteredLinesWithGlyph(sb, font, lines, glyph, centerX, TopToCenter(lines, topY, spacing), spacing, color);
        }

        private static float TopToCenter(string[] lines, float topY, float spacing)
        {
            return topY + (lines.Length - 1) * spacing / 2f;
        }

        // One sentence with a button glyph in the middle of it, centred as a whole.
        public static void DrawSentence(SpriteBatch sb, SpriteFont font, string before, Texture2D glyph, string after, float centerX, float y, Color color)
        {
            Vector2 beforeSize = font.MeasureString(before);
            Vector2 afterSize = font.MeasureString(after);
            float gap = LabelGap * 2 + GlyphSize;

            float left = centerX - (beforeSize.X + gap + afterSize.X) / 2f;
            PromptBar.DrawLabel(sb, font, before, new Vector2(left, y + (GlyphSize - beforeSize.Y) / 2f), color);
            left += beforeSize.X + LabelGap;
            PromptBar.DrawGlyph(sb, glyph, new Vector2(left, y), Color.White);
            left += GlyphSize + LabelGap;
            PromptBar.DrawLabel(sb, font, after, new Vector2(left, y + (GlyphSize - afterSize.Y) / 2f), color);
        }

        // A glyph followed by a block of lines, the two centred together on a point; the glyph
        // sits level with the block's middle.
        public static void DrawCenteredLinesWithGlyph(SpriteBatch sb, SpriteFont font, string[] lines, Texture2D glyph, float centerX, float centerY, float spacing, Color color)
        {
            float block = BlockWidth(font, lines);
            float lineHeight = font.MeasureString(lines[0]).Y;
            float blockLeft = centerX - (GlyphSize + LabelGap + block) / 2f;
            PromptBar.DrawGlyph(sb, glyph, new Vector2(blockLeft, centerY + (lineHeight - GlyphSize) / 2f), Color.White);
            DrawCenteredLines(sb, font, lines, blockLeft + GlyphSize + LabelGap + block / 2f, centerY, spacing, color);
        }

        // The lead-in, then the glyph, then what follows, hanging from the left edge. Nothing is
        // drawn after the glyph when there is no consequent.
        public static void DrawSentenceLeft(SpriteBatch sb, SpriteFont font, string before, Texture2D glyph, string after, float x, float y, Color color)
        {
            float glyphX = GlyphColumn(font, x, before);
            DrawLineWithGlyph(sb, font, before, glyph, x, glyphX, y, color);
            if (string.IsNullOrEmpty(after))
            {
                return;
            }
            PromptBar.DrawLabel(sb, font, after, new Vector2(glyphX + GlyphSize + LabelGap, y), color);
        }

        // One line with its glyph on a given column.
        public static void DrawLineWithGlyph(SpriteBatch sb, SpriteFont font, string label, Texture2D glyph, float x, float glyphX, float y, Color color)
        {
            float height = font.MeasureString(label).Y;
            PromptBar.DrawLabel(sb, font, label, new Vector2(x, y), color);
            PromptBar.DrawGlyph(sb, glyph, new Vector2(glyphX, y + (height - GlyphSize) / 2f), Color.White);
        }

        // A label, then the input that does it, and any alternative input after "or".
        // The glyph sits one LabelGap to the right of the label.
        public static void DrawRow(SpriteBatch sb, SpriteFont font, string label, string orText, float x, float y, Color color, params Texture2D[] glyphs)
        {
            DrawRowAt(sb, font, label, orText, x, GlyphColumn(font, x, label), y, color, glyphs);
        }

        // The right edge of a row drawn on that layout.
        public static float RowRight(SpriteFont font, string orText, float glyphX, params Texture2D[] glyphs)
        {
            if (glyphs.Length == 0)
            {
                return glyphX;
            }
            float right = glyphX;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (i > 0)
                {
                    right += LabelGap + font.MeasureString(orText).X * OrScale + OrGap;
                }
                right += GlyphSize + GlyphGap;
            }
            return right - GlyphGap;
        }

        // The row with its glyphs on a given column.
        public static void DrawRowAt(SpriteBatch sb, SpriteFont font, string label, string orText, float x, float glyphX, float y, Color color, params Texture2D[] glyphs)
        {
            Vector2 labelSize = font.MeasureString(label);
            PromptBar.DrawLabel(sb, font, label, new Vector2(x, y + (GlyphSize - labelSize.Y) / 2f), color);

            float left = glyphX;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (i > 0)
                {
                    Vector2 orSize = font.MeasureString(orText);
                    PromptBar.DrawLabel(sb, font, orText, new Vector2(left + LabelGap, y + (GlyphSize - orSize.Y) / 2f), color, OrScale);
                    left += LabelGap + orSize.X * OrScale + OrGap;
                }
                PromptBar.DrawGlyph(sb, glyphs[i], new Vector2(left, y), Color.White);
                left += GlyphSize + GlyphGap;
            }
        }
    }
}
