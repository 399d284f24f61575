/*
 * Shows a title image stretched over the screen with the build version in the lower-left corner,
 * and starts menu music once settings are loaded. A chain of timer callbacks drives the fades. A
 * 500 ms start delay holds the screen black, followed by a 500 ms fade-in. While later images
 * remain, a 500 ms hold and a 500 ms fade-out step to the next image and fade in again. Select or
 * cancel from any player, once the last image is current, sets the fly-away flag and loads the
 * main menu through the loading screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PlainSight
{
    public class SplashScreens : GameScreen
    {

        #region Fields

        List<Texture2D> Images;
        SpriteFont VersionFont;
        /// <summary>
        /// Index into Images; the fade-out handler never lets it go past the last image.
        /// </summary>
        int CurrentScreenIndex;


        /// <summary>
        /// A null timer means that phase is not running; each handler clears its own timer on
        /// expiry and creates the next one.
        /// </summary>
        Timer tStart, tFadeIn, tStill, tFadeOut;
        #endregion

        #region Constructor

        public SplashScreens()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            Images = new List<Texture2D>();
            CurrentScreenIndex = 0;

            tStart = new Timer();
            tStart.MillisecondsUntilExpire = 500;
            tStart.OnTimerExpired += tStart_OnTimerExpired;
            // Started in the constructor, so the black hold counts from when the screen is
            // created.
            tStart.Start();
        }
        #endregion

        #region Overrides

        public override void LoadContent()
        {
            base.LoadContent();

            // One image is loaded for either language, so the hold and fade-out phases never start
            // and the chain ends after the first fade-in.
            if (Globals.Language == "schinese")
            {
                Images.Add(ScreenManager.Game.Content.Load<Texture2D>("images/Ctitlescreen"));
            }
            else
            {
                Images.Add(ScreenManager.Game.Content.Load<Texture2D>("images/titlescreen"));
            }
            VersionFont = ScreenManager.Game.Content.Load<SpriteFont>("fonts/optionsmenufont");
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored until the last image is current; with one image, that is true from
            // the start.
            if (CurrentScreenIndex < Images.Count - 1)
                return;

            // Look for any key or mouse button presses/thumbstick movement
            if (input.IsMenuSelect(null, out PlayerIndex playerIndex)
                   || input.IsMenuCancel(null, out playerIndex))
            {
                // Adopts whichever player pressed as the controlling player.
                ControllingPlayer = playerIndex;
                Globals.DoLoadingScreenFlyAway = true;
                LoadingScreen.Load(ScreenManager, true, null,
                        new MainMenuBackgroundScreen(),
                        new MainMenuScreen());
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!ScreenManager.SettingsLoaded)
                return;

            // Runs every frame once settings are loaded: paused music is started again on the menu
            // track with MediaPlayer.Play, and otherwise Effects.PlayMenuMusic is called.
            if (MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Play(Effects.MenuMusic);
            else
                Effects.PlayMenuMusic();
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle r = new Rectangle(0, 0, viewport.Width, viewport.Height);
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            ScreenManager.SpriteBatch.Begin();

            // Draw the Current Screen as a background
            ScreenManager.SpriteBatch.Draw(Images[CurrentScreenIndex], r, Color.White);

            // Game version, bottom left corner.
            if (VersionFont != null)
            {
                Vector2 versionSize = VersionFont.MeasureString(Globals.BuildVersion);
                // On a 720-high viewport with text 20 pixels tall, the version is drawn at (12,
                // 692), 8 pixels above the bottom edge; Color.White * 0.5f makes it half
                // transparent.
                Vector2 corner = new Vector2(12f, viewport.Height - versionSize.Y - 8f);
                ScreenManager.SpriteBatch.DrawString(VersionFont, Globals.BuildVersion,
                    corner, Color.White * 0.5f);
            }

            ScreenManager.SpriteBatch.End();

            // Hold the screen black until the start delay has passed.
            if (tStart != null && !tStart.Expired)
                ScreenManager.FadeBackBufferToBlack(1f);

            // Fade between different logo screens.
            if (tFadeIn != null)
                ScreenManager.FadeBackBufferToBlack(tFadeIn.FloatLerp(1f, 0f));

            // The fade-out uses the reverse endpoints of the fade-in, 0 to 1.
            if (tFadeOut != null)
                ScreenManager.FadeBackBufferToBlack(tFadeOut.FloatLerp(0f, 1f));

            if (TransitionPosition > 0)
            {
                // A lerp with amount 0 returns its first argument, so d is 1 - TransitionAlpha,
                // which deepens the black as the screen transitions off.
                float d = MathHelper.Lerp(1f - TransitionAlpha, 1f, 0);
                ScreenManager.FadeBackBufferToBlack(d);
            }

        }

        #endregion

        #region Methods

        private void tFadeIn_OnTimerExpired(Timer t)
        {
            tFadeIn = null;

            // A hold phase starts only if more images follow.
            if (CurrentScreenIndex < Images.Count - 1)
            {
                tStill = new Timer();
                tStill.MillisecondsUntilExpire = 500;
                tStill.OnTimerExpired += tStill_OnTimerExpired;
                tStill.Start();
            }
        }

        private void tStill_OnTimerExpired(Timer t)
        {
            tStill = null;
            if (CurrentScreenIndex < Images.Count - 1)
            {
                tFadeOut = new Timer();
                tFadeOut.MillisecondsUntilExpire = 500;
                tFadeOut.OnTimerExpired += tFadeOut_OnTimerExpired;
                tFadeOut.Start();
            }
        }

        private void tFadeOut_OnTimerExpired(Timer t)
        {
            tFadeOut = null;
            CurrentScreenIndex++;
            // Stepping past the last image is undone and the chain stops, so Draw's
            // Images[CurrentScreenIndex] stays in range.
            if (CurrentScreenIndex == Images.Count)
            {
                CurrentScreenIndex--;
                return;
            }
            tFadeIn = new Timer();
            tFadeIn.MillisecondsUntilExpire = 500;
            tFadeIn.OnTimerExpired += tFadeIn_OnTimerExpired;
            tFadeIn.Start();
        }

        private void tStart_OnTimerExpired(Timer t)
        {
            tFadeIn = new Timer();
            tFadeIn.MillisecondsUntilExpire = 500;
            tFadeIn.OnTimerExpired += tFadeIn_OnTimerExpired;
            tFadeIn.Start();
        }
        #endregion

    }
}
