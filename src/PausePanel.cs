using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    /// <summary>
    /// Shared geometry for pause-themed panels (pause menu + options), so
    /// titles, entries and the panel frame sit at the same y across screens.
    /// </summary>
    public static class PausePanel
    {
        /// <summary>Y of the title's center.</summary>
        public const float TitleY = 180f;
        /// <summary>Title scale.</summary>
        public const float TitleScale = 1.25f;
        /// <summary>Y of the first entry.</summary>
        public const float FirstEntryY = 275f;

        private const int Width = 200;
        private const int Height = 400;

        /// <summary>The panel sprite draws into this rect, centered between the title's top and the last entry's bottom.</summary>
        public static Rectangle Bounds(SpriteFont font, string title, int entryCount, int viewportWidth)
        {
            float top = TitleY - font.MeasureString(title).Y * TitleScale / 2f;
            float bottom = FirstEntryY + (entryCount - 1) * font.LineSpacing + (font.LineSpacing / 2f);
            float centerY = (top + bottom) / 2;

            return new Rectangle(viewportWidth / 2 - Width / 2, (int)(centerY - Height / 2f), Width, Height);
        }
    }
}
