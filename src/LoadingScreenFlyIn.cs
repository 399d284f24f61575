/*
 * Draws the loading picture cut into ten pieces, each sliding between its place in the assembled
 * picture and a spot just beyond one screen edge. The constructor loads the picture, using a
 * separate texture when the language is "schinese". It takes each piece's assembled position from
 * the top-left of its source rectangle, so the pieces rebuild the picture at 1:1 from the screen
 * origin, and then derives a matching off-screen position for each piece. Draw places every piece
 * by easing between the two positions with a squared curve driven by the caller's delta.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury.Renderers;
using Krypton;

namespace PlainSight
{
    class LoadingScreenFlyIn
    {
        public const int DurationMilliseconds = 1000;

        /// <summary>
        /// These are regions of the texture, and their top-left corners double as on-screen
        /// destinations.
        /// </summary>
        private static readonly Rectangle[] SourceRectangles = new Rectangle[]
        {
            new Rectangle(0, 0, 352, 241),
            new Rectangle(351, 0, 265, 423),
            new Rectangle(616, 0, 254, 195),
            new Rectangle(872, 0, 136, 194),
            new Rectangle(1008, 0, 135, 195),
            new Rectangle(1144, 0, 136, 194),
            new Rectangle(616, 194, 664, 227),
            new Rectangle(0, 240, 352, 480),
            new Rectangle(352, 421, 443, 299),
            new Rectangle(796, 421, 484, 299),
        };

        Vector2[] AssembledPositions;
        Vector2[] OffScreenPositions;
        Texture2D LoadingScreenTexture;

        public LoadingScreenFlyIn()
        {
            LoadingScreenTexture = Globals.ContentManager.Load<Texture2D>(Globals.Language == "schinese" ? "images\\Cloadingscreen" : "images\\loadingscreen");

            AssembledPositions = new Vector2[SourceRectangles.Length];
            OffScreenPositions = new Vector2[SourceRectangles.Length];

            for (int i = 0; i < SourceRectangles.Length; i++)
            {
                AssembledPositions[i] = new Vector2(SourceRectangles[i].Left, SourceRectangles[i].Top);
            }

            // Piece 0 (x 0, width 352) moves left by its x plus its width and ends at x = -352,
            // just past the left edge. Pieces 1 and 2 move up by their y plus their height in the
            // same way, so piece 1 ends at y = -423.
            OffScreenPositions[0] = AssembledPositions[0] + new Vector2(-1f * (AssembledPositions[0].X + SourceRectangles[0].Width), 0f);
            OffScreenPositions[1] = AssembledPositions[1] + new Vector2(0f, -1f * (AssembledPositions[1].Y + SourceRectangles[1].Height));
            OffScreenPositions[2] = AssembledPositions[2] + new Vector2(0f, -1f * (AssembledPositions[2].Y + SourceRectangles[2].Height));
            // Right-moving pieces shift by PictureWidth minus their x, so their left edge lands
            // exactly on the right edge; piece 3 at x 872 ends at x = PictureWidth.
            OffScreenPositions[3] = AssembledPositions[3] + new Vector2(ScreenManager.PictureWidth - AssembledPositions[3].X, 0f);
            OffScreenPositions[4] = AssembledPositions[4] + new Vector2(ScreenManager.PictureWidth - AssembledPositions[4].X, 0f);
            OffScreenPositions[5] = AssembledPositions[5] + new Vector2(ScreenManager.PictureWidth - AssembledPositions[5].X, 0f);
            OffScreenPositions[6] = AssembledPositions[6] + new Vector2(ScreenManager.PictureWidth - AssembledPositions[6].X, 0f);
            // Pieces 7 and 8 drop until their top edge sits at PictureHeight.
            OffScreenPositions[7] = AssembledPositions[7] + new Vector2(0f, ScreenManager.PictureHeight - AssembledPositions[7].Y);
            OffScreenPositions[8] = AssembledPositions[8] + new Vector2(0f, ScreenManager.PictureHeight - AssembledPositions[8].Y);
            OffScreenPositions[9] = AssembledPositions[9] + new Vector2(ScreenManager.PictureWidth - AssembledPositions[9].X, 0f);
        }

        public void Draw(SpriteBatch spriteBatch, float delta)
        {
            // A delta of 1 puts every piece in its assembled place and 0 puts all of them off
            // screen. Squaring first eases the motion: delta 0.5 gives 0.25 and a lerp factor of
            // 0.75, so the pieces sit three quarters of the way out.
            float percentInverse = (delta) * (delta);

            spriteBatch.Begin();

            for (int i = 0; i < SourceRectangles.Length; i++)
            {
                spriteBatch.Draw(LoadingScreenTexture, Vector2.Lerp(AssembledPositions[i], OffScreenPositions[i], 1f - percentInverse), SourceRectangles[i], Color.White);
            }

            spriteBatch.End();        
        }
    }
}
