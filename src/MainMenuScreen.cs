/*
 * Runs the main menu, a popup panel with a title and localized entries that slides in from 1000
 * pixels above its resting place during transitions and can open with the loading picture flying
 * apart. The constructor sets transition times and builds ten-piece fly-away tables. LoadContent
 * loads shared sounds, the loading texture and the particle system before it builds the entries.
 * Update clears Globals.DoLoadingScreenFlyAway once the screen is active, so the fly-away plays
 * only on the first appearance. Entry handlers either exit this screen or stack another screen on
 * top, and a pending network invite sends the player straight to the lobby.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using ProjectMercury.Renderers;

namespace PlainSight
{
    // The main menu screen is the first thing displayed when the game starts up.
    public class MainMenuScreen : MenuScreen
    {
        private Texture2D LoadingScreenTexture;
        /// <summary>
        /// The fly-away tables hold each piece's texture region, its assembled position (the
        /// region's top-left) and the position just past the screen edge it leaves toward.
        /// </summary>
        private Rectangle[] SourceRectangles;
        private Vector2[] StartingPositions;
        private Vector2[] EndingPositions;

        #region Initialization
        /// <summary>
        /// This is the full displacement of the panel, title and entries, 1000 pixels straight up,
        /// and it is scaled by the square of TransitionPosition.
        /// </summary>
        Vector2 offset;

        private const float TitleScale = 1.25f;

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("Main Menu")
        {
            IsPopup = true;

            // The fly-away gets a 1-second transition on, while plain appearances take 0.5
            // seconds. The flag is read here, before Update can clear it.
            if (Globals.DoLoadingScreenFlyAway)
            {
                TransitionOnTime = TimeSpan.FromSeconds(1f);
            }
            else
            {
                TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            }

            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            offset = new Vector2(0, -1000);
            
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
                StartingPositions[i] = new Vector2(SourceRectangles[i].Left, SourceRectangles[i].Top);
            }

            // Piece 0 ends at x = -352 (its x of 0 minus its width of 352), and pieces 1 and 2 end
            // above the top edge. Right-moving pieces end with their left edge at PictureWidth,
            // and pieces 7 and 8 end with their top at PictureHeight.
            EndingPositions[0] = StartingPositions[0] + new Vector2(-1f * (StartingPositions[0].X + SourceRectangles[0].Width), 0f);
            EndingPositions[1] = StartingPositions[1] + new Vector2(0f, -1f * (StartingPositions[1].Y + SourceRectangles[1].Height));
            EndingPositions[2] = StartingPositions[2] + new Vector2(0f, -1f * (StartingPositions[2].Y + SourceRectangles[2].Height));
            EndingPositions[3] = StartingPositions[3] + new Vector2(ScreenManager.PictureWidth - StartingPositions[3].X, 0f);
            EndingPositions[4] = StartingPositions[4] + new Vector2(ScreenManager.PictureWidth - StartingPositions[4].X, 0f);
            EndingPositions[5] = StartingPositions[5] + new Vector2(ScreenManager.PictureWidth - StartingPositions[5].X, 0f);
            EndingPositions[6] = StartingPositions[6] + new Vector2(ScreenManager.PictureWidth - StartingPositions[6].X, 0f);
            EndingPositions[7] = StartingPositions[7] + new Vector2(0f, ScreenManager.PictureHeight - StartingPositions[7].Y);
            EndingPositions[8] = StartingPositions[8] + new Vector2(0f, ScreenManager.PictureHeight - StartingPositions[8].Y);
            EndingPositions[9] = StartingPositions[9] + new Vector2(ScreenManager.PictureWidth - StartingPositions[9].X, 0f);
        }

        /// <summary>
        /// Fills in the latter portion of the constructor.
        /// </summary>
        void InitializeMenuEntries()
        {

            // The English labels are built first and all of them are replaced when the language is
            // "schinese".
            MenuEntry playGameMenuEntry = new MenuEntry("Play");
            MenuEntry optionsMenuEntry = new MenuEntry("Options");
            MenuEntry adjustScreenMenuEntry = new MenuEntry("Adjust Screen");
            MenuEntry creditsMenuEntry = new MenuEntry("Credits");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");
            if (Globals.Language == "schinese")
            {
                playGameMenuEntry = new MenuEntry("开始游戏");
                optionsMenuEntry = new MenuEntry("选项");
                adjustScreenMenuEntry = new MenuEntry("调整显示区域");
                creditsMenuEntry = new MenuEntry("制作人员");
                exitMenuEntry = new MenuEntry("退出");
            }
            // Hook up menu event handlers.
            playGameMenuEntry.Selected += PlayGameMenuEntrySelected;
            adjustScreenMenuEntry.Selected += AdjustScreenMenuEntrySelected;
            exitMenuEntry.Selected += ExitGameSelected;
            creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;

            // Add entries to the menu.
            this.menuEntries.Clear();
            // The resulting order is Play, Options, Credits, Exit in English and Play, Credits,
            // Adjust Screen, Exit for "schinese". Handlers are attached to all five entries, but
            // only the entries added here appear.
            MenuEntries.Add(playGameMenuEntry);
            if (Globals.Language != "schinese")
            {
                menuEntries.Add(optionsMenuEntry);
            }
            menuEntries.Add(creditsMenuEntry);

            if (Globals.Language == "schinese")
            {
                MenuEntries.Add(adjustScreenMenuEntry);
            }
            MenuEntries.Add(exitMenuEntry);
        }


        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MainMenuScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Round totals start over each time the menu loads its content.
            Globals.ResetRoundTotals();

            InputState.KeyboardPlayerActive = false;

            // Vibration is switched off on every pad index below InputState.MaxInputs, so a rumble
            // left running does not continue in the menu.
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
            }

            Ninja ninja = new Ninja();
            Sniper sniper = new Sniper();
            BlueKnight blueknight = new BlueKnight();
            Everyone everyone = new Everyone();

            // The sounds are stored in static Effects fields. The attack sound is also played at
            // the end of this method when the fly-away is due.
            Effects.AttackSound = Globals.ContentManager.Load<SoundEffect>("sounds\\attack");
            Effects.StunSound = Globals.ContentManager.Load<SoundEffect>("sounds\\stun");
            Effects.KillSound = Globals.ContentManager.Load<SoundEffect>("sounds\\kill");
            Effects.GunSound = Globals.ContentManager.Load<SoundEffect>("sounds\\gunshot");
            Effects.SwordHit = Globals.ContentManager.Load<SoundEffect>("sounds\\swordhit");
            Effects.AimSound = Globals.ContentManager.Load<SoundEffect>("sounds\\aim");
            Effects.SmokeBombSound = Globals.ContentManager.Load<SoundEffect>("sounds\\smokebombsound");

            LoadingScreenTexture = Globals.ContentManager.Load<Texture2D>("images\\loadingscreen");
            if (Globals.Language == "schinese")
            {
                LoadingScreenTexture = Globals.ContentManager.Load<Texture2D>("images\\Cloadingscreen");
            }

            // The particle renderer takes the graphics device service from the game's service
            // container, and it loads its content before the ParticleEffectManager is built on it.
            Globals.ParticleRenderer = new SpriteBatchRenderer
            {
                GraphicsDeviceService = (IGraphicsDeviceService)ScreenManager.Game.Services.GetService(typeof(IGraphicsDeviceService))
            };
            Globals.ParticleRenderer.LoadContent(Globals.ContentManager);
            Effects.ParticleManager = new ProjectMercury.ParticleEffectManager(Globals.ParticleRenderer);
            
            InitializeMenuEntries();  

            if (Globals.DoLoadingScreenFlyAway == true)
            {
                Effects.AttackSound.Play();
            }

        }

        #endregion

        #region Handle Input

        void PlayGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // With network play available, the menu goes to the play-mode choice; otherwise it
            // goes straight to game selection. In both cases this screen exits first.
            if (NetworkManager.IsAvailable)
            {
                ExitScreen();
                ScreenManager.AddScreen(new PlayModeMenuScreen(), null);
            } 
            else
            {
                ExitScreen();
                ScreenManager.AddScreen(new GameSelectMenuScreen(), null);
            }
        }

        void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            ScreenManager.AddScreen(new CreditScreen(), null);
        }

        void AdjustScreenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Adjust Screen and Exit stack their screen on top without exiting the menu, which
            // stays underneath; Play, Credits and Options replace it.
            ScreenManager.AddScreen(new AdjustmentScreen(), e.PlayerIndex);
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            // The options screen receives this menu instance.
            ScreenManager.AddScreen(new OptionsMenuScreen(this), e.PlayerIndex);
        }

        void ExitGameSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new QuitScreen(), e.PlayerIndex);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // An invite is acted on only while the menu is the active screen; the menu then exits
            // and the lobby is added.
            if (IsActive && NetworkManager.HasPendingInvite)
            {
                this.ExitScreen();

                ScreenManager.AddScreen(new LobbyScreen(), null);
            }

            // The loading picture flies away once, while the menu first comes on.
            if (ScreenState == ScreenState.Active)
                Globals.DoLoadingScreenFlyAway = false;

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);

            // After the base cancel handling runs, the splash screens are added, so cancelling
            // leads back to them.
            ScreenManager.AddScreen(new SplashScreens(), null);
        }

        string MenuTitleText
        {
            get { return Globals.Language == "schinese" ? "主菜单" : "Main Menu"; }
        }

        protected override void UpdateMenuEntryLocations()
        {
            Vector2 position = new Vector2(0f, LayOutPanel(MenuTitleText, TitleScale).FirstEntryY);
            // Squaring TransitionPosition makes the slide slow down near rest: at 1 the entries
            // sit 1000 pixels above their spot, and at 0.5 only 250 pixels above.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // update each menu entry's location in turn
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntry menuEntry = MenuEntries[i];

                // Each entry is centered on x = 640, so an entry 200 pixels wide starts at x =
                // 540.
                position.X = 640 - menuEntry.GetWidth(this) / 2;
                menuEntry.Position = position + offset * transitionOffset;

                // Entries stack downward from the panel layout's FirstEntryY, and each one moves
                // the next down by its own GetHeight.
                position.Y += menuEntry.GetHeight(this);
            }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // The pieces are drawn only while the screen transitions on and the flag is still set.
            // At TransitionPosition 1 they sit assembled and at 0 they sit off screen. They are
            // drawn before the panel, so the panel and title cover them.
            if (ScreenState == ScreenState.TransitionOn && Globals.DoLoadingScreenFlyAway == true)
            {
                ScreenManager.SpriteBatch.Begin();

                for (int i = 0; i < 10; i++)
                {
                    ScreenManager.SpriteBatch.Draw(LoadingScreenTexture, Vector2.Lerp(StartingPositions[i], EndingPositions[i], 1f - transitionOffset), SourceRectangles[i], Color.White);
                }

                ScreenManager.SpriteBatch.End();
            }

            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).

            string title = MenuTitleText;

            // Draw the menu title centered on the screen
            ScreenManager.SpriteBatch.Begin();
            PanelLayout panelLayout = LayOutPanel(title, TitleScale);
            Vector2 titlePosition = new Vector2(640, panelLayout.TitleY);
            // The origin is half the unscaled text size, and DrawString applies TitleScale around
            // it, so the title stays centered on x = 640.
            Vector2 titleOrigin = ScreenManager.MenuFont.MeasureString(title) / 2;
            Color titleColor = new Color(55, 55, 55);
            Rectangle panelRect = panelLayout.Bounds;
            // The panel moves by the same eased offset as the title and entries, truncated to
            // whole pixels for the rectangle.
            panelRect.Offset((int)(offset.X * transitionOffset), (int)(offset.Y * transitionOffset));
            ScreenManager.SpriteBatch.Draw(panel, panelRect, Color.White);
            ScreenManager.SpriteBatch.DrawString(ScreenManager.MenuFont, title, titlePosition + offset * transitionOffset, titleColor, 0, titleOrigin, TitleScale, SpriteEffects.None, 0);
            ScreenManager.SpriteBatch.End();


            base.Draw(gameTime);
        }


        #endregion
    }
}
