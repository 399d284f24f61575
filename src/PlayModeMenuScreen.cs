/*
 * Builds a popup menu for local play, hosting, joining or going back, and opens a lobby,
 * game-select or main menu screen for each choice. LayOutPanel gives the panel bounds, title row
 * and first entry row to both UpdateMenuEntryLocations and Draw, so the entries, title and panel
 * line up. The offset field, scaled by the square of TransitionPosition, slides all of them
 * vertically during transitions. Update moves to the lobby whenever a network invite is pending
 * while this screen is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PlainSight
{
    public class PlayModeMenuScreen : MenuScreen
    {
        /// <summary>
        /// Full slide displacement: at TransitionPosition 1 everything sits 1000 pixels above its
        /// resting place.
        /// </summary>
        private Vector2 offset;
        /// <summary>
        /// Optional message under the panel; null or empty skips it, as the parameterless
        /// constructor passes.
        /// </summary>
        private string StatusText;

        private const float TitleScale = 1.25f;

        public PlayModeMenuScreen() : this(null) { }

        /// <summary>
        /// Replaced in LoadContent for simplified Chinese and measured for layout, so it must be
        /// final before UpdateMenuEntryLocations or Draw runs.
        /// </summary>
        private string TitleText = "Play";

        public PlayModeMenuScreen(string statusText)
            : base("Play")
        {
            IsPopup = true;
            StatusText = statusText;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            offset = new Vector2(0f, -1000f);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            MenuEntry hostMenuEntry = new MenuEntry("Host Online Game");
            MenuEntry joinMenuEntry = new MenuEntry("Join Online Game");
            MenuEntry localMenuEntry = new MenuEntry("Local Play");
            MenuEntry backMenuEntry = new MenuEntry("Back");

            // Rebuilds all four entries with simplified Chinese labels, so handlers are attached
            // only after this branch.
            if (Globals.Language == "schinese")
            {
                TitleText = "开始游戏";
                hostMenuEntry = new MenuEntry("创建联机游戏");
                joinMenuEntry = new MenuEntry("加入联机游戏");
                localMenuEntry = new MenuEntry("本地游戏");
                backMenuEntry = new MenuEntry("返回");
            }

            hostMenuEntry.Selected += HostMenuEntrySelected;
            joinMenuEntry.Selected += JoinMenuEntrySelected;
            localMenuEntry.Selected += LocalMenuEntrySelected;
            backMenuEntry.Selected += OnCancel;

            // Clearing first keeps repeated loads from duplicating entries; the adds below put
            // Local Play first.
            menuEntries.Clear();

            MenuEntries.Add(localMenuEntry);
            MenuEntries.Add(hostMenuEntry);
            MenuEntries.Add(joinMenuEntry);
            MenuEntries.Add(backMenuEntry);
        }

        void HostMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Only hosting starts a lobby on the network before the lobby screen is shown.
            NetworkManager.HostLobby();
            ExitScreen();
            ScreenManager.AddScreen(new LobbyScreen());
        }

        void JoinMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            ScreenManager.AddScreen(new LobbyScreen());
        }

        void LocalMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            ScreenManager.AddScreen(new GameSelectMenuScreen(true));
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            base.OnCancel(playerIndex);
            Globals.DoLoadingScreenFlyAway = false;
            ScreenManager.AddScreen(new MainMenuScreen());
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // A pending invite sends the player straight to the lobby, but only from the active
            // screen.
            if (IsActive && NetworkManager.HasPendingInvite)
            {
                ExitScreen();
                ScreenManager.AddScreen(new LobbyScreen());
            }
        }

        protected override void UpdateMenuEntryLocations()
        {
            PanelLayout layout = LayOutPanel(TitleText, TitleScale);

            Vector2 position = new Vector2(0f, layout.FirstEntryY);

            // Squaring eases the slide: at TransitionPosition 0.5 the factor is 0.25, moving
            // entries 250 pixels up.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Centers each entry on x = 640; a 200-pixel-wide entry starts at 540.
                position.X = 640 - menuEntry.GetWidth(this) / 2;

                menuEntry.Position = position + offset * transitionOffset;

                position.Y += menuEntry.GetHeight(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            ScreenManager.SpriteBatch.Begin();

            PanelLayout layout = LayOutPanel(TitleText, TitleScale);
            Vector2 titlePosition = new Vector2(640f, layout.TitleY);
            Vector2 titleOrigin = ScreenManager.MenuFont.MeasureString(TitleText) / 2;
            Color titleColor = new Color(55, 55, 55);

            Rectangle panelRect = layout.Bounds;
            // The panel takes the same eased offset, truncated to whole pixels, so it moves with
            // the entries and title.
            panelRect.Offset((int)(offset.X * transitionOffset), (int)(offset.Y * transitionOffset));

            ScreenManager.SpriteBatch.Draw(panel, panelRect, Color.White);

            ScreenManager.SpriteBatch.DrawString(ScreenManager.MenuFont, TitleText,
                titlePosition + offset * transitionOffset, titleColor, 0,
                titleOrigin, TitleScale, SpriteEffects.None, 0);

            if (!string.IsNullOrEmpty(StatusText))
            {
                Vector2 statusSize = ScreenManager.GameFont.MeasureString(StatusText);
                // Centered on x = 640 and 20 pixels below the moved panel, so the status line
                // slides with it and also fades by TransitionAlpha.
                Vector2 statusPosition = new Vector2(640f - statusSize.X / 2, panelRect.Bottom + 20);
                ScreenManager.SpriteBatch.DrawString(ScreenManager.GameFont, StatusText,
                    statusPosition, Color.Yellow * TransitionAlpha);
            }

            ScreenManager.SpriteBatch.End();

            // Called after End, so the entries are drawn after the panel and title.
            base.Draw(gameTime);
        }
    }
}
