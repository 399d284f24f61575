/*
 * Shows a loading picture between screens. Load tells every current screen to exit and adds a
 * LoadingScreen that holds the screens to bring in next. Draw raises a flag once this screen is
 * active and alone in the manager. The following Update removes the loading screen, adds the
 * queued screens under the same controlling player and resets elapsed game time. The picture
 * itself is drawn only when the caller marked the load as slow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    internal class LoadingScreen : GameScreen
    {
        #region Fields
        bool loadingIsSlow;
        /// <summary>
        /// Set by Draw and read by Update; once it is true, the next Update swaps in the queued
        /// screens.
        /// </summary>
        bool otherScreensAreGone;
        /// <summary>
        /// Added in array order when the swap happens; null elements are skipped.
        /// </summary>
        GameScreen[] screensToLoad;

        #endregion
        private Texture2D LoadingTex;
        #region Initialization
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            LoadingTex = Globals.ContentManager.Load<Texture2D>("images\\loadingscreen");
            // When Globals.Language is "schinese", a second texture replaces the default one,
            // which has already been loaded.
            if (Globals.Language == "schinese")
            {
                LoadingTex = Globals.ContentManager.Load<Texture2D>("images\\Cloadingscreen");
            }
        }

        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }


        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // Loading the new screens can take a while, and resetting elapsed time keeps that
                // pause out of the next frame's timing.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The flag is set here rather than in Update, so at least one Draw of the lone loading
            // screen happens before the queued screens are added, and a slow-load picture reaches
            // the screen first.
            if (this.ScreenState == ScreenState.Active &&
                ScreenManager.GetScreens().Length == 1)
            {
                otherScreensAreGone = true;
            }

            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                spriteBatch.Begin();
                spriteBatch.Draw(LoadingTex, new Vector2(0, 0), Color.White);
                spriteBatch.End();

            }
        }

        #endregion
    }
}
