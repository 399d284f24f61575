/*
 * Shows a popup pause menu over a running GamePlayScreen; media playback is paused when it opens
 * and resumed when the player resumes or cancels. The panel, title and entries all shift downward
 * by offset times TransitionPosition, so they slide together. Restart exits the menu and asks the
 * paused screen to restart. Quit starts a one-second timer, during which ten pieces of the
 * loading-screen image fly in from the screen edges, and when it expires the main menu is loaded.
 * Volume entries respond to the value adjuster, and any change is saved once when the screen
 * unloads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    class PauseMenuScreen : MenuScreen
    {
        /// <summary>
        /// The slide distance at full transition: TransitionPosition 0.3 moves everything 300
        /// pixels down, and 1 moves it 1000 down, past the bottom of a 720-high screen.
        /// </summary>
        Vector2 offset = new Vector2(0f, 1000f);

        /// <summary>
        /// Parallel arrays of ten, filled by Initialize: the part of the loading image each piece
        /// shows, where it sits when the image is assembled, and where it sits off screen.
        /// </summary>
        Rectangle[] SourceRectangles;
        Vector2[] StartingPositions;
        Vector2[] EndingPositions;
        Texture2D LoadingScreenTexture;
        public GamePlayScreen PausedGameScreen;
        MenuValueAdjuster VolumeAdjuster = new MenuValueAdjuster();
        /// <summary>
        /// Records any successful volume step, so settings are written once in UnloadContent
        /// instead of on every step.
        /// </summary>
        bool VolumeChanged;

        /// <summary>
        /// Runs only after Quit is chosen, and its expiry starts the move to the main menu.
        /// </summary>
        Timer FadeOutTimer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PauseMenuScreen(GamePlayScreen gameScreen)
            : base("Paused")
        {
            string resumeText = "Resume";
            string restartText = "Restart";
            string quitText = "Quit";
            // Chinese gets localized labels and no volume entries, so the list holds three entries
            // instead of five.
            if (Globals.Language == "schinese")
            {
                resumeText = "继续";
                restartText = "重新开始";
                quitText = "退出";
            }
            MenuEntry resumeGameMenuEntry = new MenuEntry(resumeText);
            MenuEntry restartGame = new MenuEntry(restartText);
            MenuEntry quitGameMenuEntry = new MenuEntry(quitText);
            PausedGameScreen = gameScreen;

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += ReturnToGame;
            restartGame.Selected += restartGameMenuEntry_Selected;
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;

            // Adding order sets navigation order: Resume 0, Restart 1, Music 2, Sound 3, Quit 4,
            // or Quit 2 when the volume entries are left out.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(restartGame);
            if (Globals.Language != "schinese")
            {
                MenuEntries.Add(new VolumeMenuEntry("Music", VolumeMenuEntry.Channel.Music));
                MenuEntries.Add(new VolumeMenuEntry("Sound", VolumeMenuEntry.Channel.Sound));
            }
            MenuEntries.Add(quitGameMenuEntry);

            IsPopup = true;

            FadeOutTimer = new Timer();
            // The 1000 ms is also the length of the fly-in animation drawn in Draw.
            FadeOutTimer.MillisecondsUntilExpire = 1000;
            FadeOutTimer.OnTimerExpired += FadeOutTimer_OnTimerExpired;

            Initialize();
            // Music is paused only if it is playing, yet Resume is later called on either path,
            // with no check of state.
            if (Microsoft.Xna.Framework.Media.MediaPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Playing)
                Microsoft.Xna.Framework.Media.MediaPlayer.Pause();
        }

        private void restartGameMenuEntry_Selected(object sender, PlayerIndexEventArgs e)
        {
            // The menu starts exiting before the paused screen is told to restart.
            ExitScreen();
            PausedGameScreen.RestartGame();
        }

        public override void LoadContent()
        {
            // Loads the sheet the ten quit-animation pieces are cut from; the base then loads the
            // panel.
            LoadingScreenTexture = Globals.ContentManager.Load<Texture2D>("images/loadingscreen");
            base.LoadContent();
        }

        #region Handle Input
        public override void HandleInput(InputState input)
        {
            // The base handles navigation, select and cancel first; volume is then read only while
            // the screen is Active, the same condition the base uses.
            base.HandleInput(input);

            if (ScreenState != ScreenState.Active)
                return;

            int volumeDelta = VolumeAdjuster.Read(input, ControllingPlayer);
            VolumeMenuEntry volumeEntry = SelectedEntry as VolumeMenuEntry;
            // Adjust is called only when the selected entry is a volume entry and the adjuster
            // reported movement. A true result marks a real change, which plays a sound and flags
            // a save.
            if (volumeEntry != null && volumeDelta != 0 && volumeEntry.Adjust(volumeDelta))
            {
                Effects.StunSound.Play();
                VolumeChanged = true;
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Advances the adjuster's timing every frame, whether or not input arrived.
            VolumeAdjuster.Update(gameTime);
        }

        public override void UnloadContent()
        {
            // Settings go to the storage device only if at least one adjustment succeeded while
            // the menu was open.
            if (VolumeChanged)
                AudioSettings.Save(ScreenManager.StorageDevice);
            base.UnloadContent();
        }
        #endregion


        private void Initialize()
        {
            SourceRectangles = new Rectangle[10];
            StartingPositions = new Vector2[10];
            EndingPositions = new Vector2[10];

            SourceRectangles[0] = new Rectangle(0, 0, 352, 241);
            SourceRectangles[1] = new Rectangle(351, 0, 265, 423);
            SourceRectangles[2] = new Rectangle(616, 0, 254, 195);
            SourceRectangles[3] = new Rectangle(872, 0, 136, 194);
            SourceRectangles[4] = new Rectangle(1008, 0, 135, 195);
            SourceRectangles[5] = new Rectangle(1144, 0, 136, 194);
            SourceRectangles[6] = new Rectangle(616, 194, 664, 227);
            SourceRectangles[7] = new Rectangle(0, 240, 352, 480);
            SourceRectangles[8] = new Rectangle(352, 421, 443, 299);
            SourceRectangles[9] = new Rectangle(796, 421, 484, 299);

            for (int i = 0; i < 10; i++)
            {
                // Each piece starts at its own coordinates in the sheet, so pieces drawn at
                // StartingPositions rebuild the image pixel for pixel from the screen's top-left
                // corner.
                StartingPositions[i] = new Vector2(SourceRectangles[i].Left, SourceRectangles[i].Top);
            }

            // Each end position moves a piece toward one edge: piece 0 at (0,0), 352 wide, ends at
            // (-352,0); pieces 1 and 2 rise above the top by their own height; pieces 3 to 6 and 9
            // move so their left edge sits at x 1280; pieces 7 and 8 move down, for example piece
            // 8 from (352,421) to (352,720).
            EndingPositions[0] = (StartingPositions[0] + new Vector2(-1f * (StartingPositions[0].X + SourceRectangles[0].Width), 0f));
            EndingPositions[1] = (StartingPositions[1] + new Vector2(0f, -1f * (StartingPositions[1].Y + SourceRectangles[1].Height)));
            EndingPositions[2] = (StartingPositions[2] + new Vector2(0f, -1f * (StartingPositions[2].Y + SourceRectangles[2].Height)));
            EndingPositions[3] = (StartingPositions[3] + new Vector2(ScreenManager.PictureWidth - StartingPositions[3].X, 0f));
            EndingPositions[4] = (StartingPositions[4] + new Vector2(ScreenManager.PictureWidth - StartingPositions[4].X, 0f));
            EndingPositions[5] = (StartingPositions[5] + new Vector2(ScreenManager.PictureWidth - StartingPositions[5].X, 0f));
            EndingPositions[6] = (StartingPositions[6] + new Vector2(ScreenManager.PictureWidth - StartingPositions[6].X, 0f));
            EndingPositions[7] = (StartingPositions[7] + new Vector2(0f, ScreenManager.PictureHeight - StartingPositions[7].Y));
            EndingPositions[8] = (StartingPositions[8] + new Vector2(0f, ScreenManager.PictureHeight - StartingPositions[8].Y));
            EndingPositions[9] = (StartingPositions[9] + new Vector2(ScreenManager.PictureWidth - StartingPositions[9].X, 0f));

        }

        private void FadeOutTimer_OnTimerExpired(Timer t)
        {
            // Restores menu music, sets the fly-away flag, and loads the main menu background and
            // main menu through the loading screen.
            Effects.PlayMenuMusic();
            Globals.DoLoadingScreenFlyAway = true;
            LoadingScreen.Load(ScreenManager, true, null, new MainMenuBackgroundScreen(), new MainMenuScreen());
        }

        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Quit presses made while the timer is already running are ignored, so the animation
            // and the load happen once.
            if (!FadeOutTimer.Running)
                FadeOutTimer.Start();

        }

        void ReturnToGame(object sender, PlayerIndexEventArgs e)
        {
            // Resuming and cancelling do the same thing: restart media playback and close the
            // menu.
            Microsoft.Xna.Framework.Media.MediaPlayer.Resume();
            ExitScreen();

        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Microsoft.Xna.Framework.Media.MediaPlayer.Resume();
            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            string paused = "Paused";
            if (Globals.Language == "schinese")
                paused = "已暂停";

            // Draw the panel
            ScreenManager.SpriteBatch.Begin();
            // The panel size comes from the title and the entry count; its offset follows the same
            // slide as the title and entries.
            Rectangle panelRect = PausePanel.Bounds(ScreenManager.MenuFont, paused, menuEntries.Count,
                                                    ScreenManager.GraphicsDevice.Viewport.Width);
            panelRect.Offset((int)(offset.X * TransitionPosition), (int)(offset.Y * TransitionPosition));
            ScreenManager.SpriteBatch.Draw(panel, panelRect, Color.White);
            // The title is centred on the fixed point (640,180); using half the measured size as
            // origin makes the 1.25 scale grow it around that centre.
            Vector2 titleOrigin = new Vector2(640, 180);

            Vector2 titleOrigin2 = ScreenManager.MenuFont.MeasureString(paused) / 2;
            Color titleColor = new Color(55, 55, 55);
            float titleScale = 1.25f;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.MenuFont, paused, titleOrigin + offset * TransitionPosition, titleColor, 0, titleOrigin2, titleScale, SpriteEffects.None, 0);
            ScreenManager.SpriteBatch.End();

            // Call the Base.Draw to draw the entries
            base.Draw(gameTime);

            // Update the timers
            if (FadeOutTimer.Running == true)
            {
                // The pieces are placed at lerp amount 1 - Delta². At Delta 0 they sit at
                // EndingPositions, at Delta 1 they are assembled, and at Delta 0.5 the amount is
                // 0.75, three quarters of the way toward the end positions.
                float fadeAmount = (float)System.Math.Pow(FadeOutTimer.Delta, 2);

                // Draw Lines
                ScreenManager.SpriteBatch.Begin();
                for (int i = 0; i < 10; i++)
                {
                    // The pieces are drawn after base.Draw, so they cover the panel and entries.
                    ScreenManager.SpriteBatch.Draw(LoadingScreenTexture, Vector2.Lerp(StartingPositions[i], EndingPositions[i], 1f - fadeAmount), SourceRectangles[i], Color.White);
                }
                ScreenManager.SpriteBatch.End();
            }
        }

        protected override void UpdateMenuEntryLocations()
        {
            // Keeps the base's start height of 275 but replaces its horizontal slide with the
            // vertical offset used for the panel.
            Vector2 position = new Vector2(0f, 275f);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // each entry is to be centered horizontally
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this) / 2;

                // set the entry's position, slid by the same offset as the panel and title
                menuEntry.Position = position + offset * TransitionPosition;

                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }
    }
}
