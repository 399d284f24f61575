/*
 * A popup that fades the back buffer to black over its transition-on time while scaling the music
 * volume by the transition position. Once the screen is active, it stops the music and exits the
 * game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace PlainSight
{
    public class QuitScreen : GameScreen
    {
        // How long the screen and the music take to fade before the game exits.
        private static readonly TimeSpan FadeTime = TimeSpan.FromSeconds(0.4);

        private float StartingMusicVolume;
        private bool Quitting;

        public QuitScreen()
        {
            IsPopup = true;

            TransitionOnTime = FadeTime;

            // The volume is read once here, so each frame scales from the starting volume and not
            // from an already lowered one.
            StartingMusicVolume = MediaPlayer.Volume;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (Quitting)
                return; // game is already closing, ignore update

            MediaPlayer.Volume = StartingMusicVolume * TransitionPosition;
            if (ScreenState == ScreenState.Active)
            {
                MediaPlayer.Stop();
                // The flag makes any later Update return early, so the volume is left alone and
                // Exit is not called again.
                Quitting = true;
                ScreenManager.Game.Exit();
            }
        }

        public override void HandleInput(InputState input)
        {
            // does nothing
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha);
        }
    }
}
