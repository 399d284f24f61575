/*
 * Shows the game-mode menu. A left panel holds the title and entries, and a right preview panel
 * shows a thumbnail of the highlighted mode. Both panels slide in from off-screen using the
 * squared transition position. Choosing an entry pushes a ControllerSelectionScreen for that mode,
 * with the selecting controller as its controlling player. Cancelling returns to the play-mode
 * menu or to the main menu, depending on how the screen was built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    public class GameSelectMenuScreen : MenuScreen
    {
        private MenuEntry NinjaPartyEntry;
        private MenuEntry NinjaParty2Entry;
        private MenuEntry CatchAThiefEntry;
        private MenuEntry AssassinMenuEntry;
        private MenuEntry KVNMenuEntry;
        private MenuEntry DeathRaceEntry;
        private MenuEntry NinjaBattlegroundEntry;

        /// <summary>
        /// Fully off-screen offsets scaled by the transition curve; the left panel slides in from
        /// the left, the preview from the right.
        /// </summary>
        private Vector2 offsetLeft;
        private Vector2 offsetRight;

        private Texture2D lockedTexture;

        /// <summary>
        /// Chooses which menu OnCancel returns to.
        /// </summary>
        private bool fromPlayMenu;

        string GameSelectText = "Select Game";

        public GameSelectMenuScreen() : this(false)
        {
        }

        /// <summary>
        /// Passes an empty title to the base, since Draw renders its own heading inside the panel.
        /// </summary>
        public GameSelectMenuScreen(bool fromPlayMenu) : base("")
        {
            this.fromPlayMenu = fromPlayMenu;

            TransitionOnTime = TimeSpan.FromMilliseconds(500);

            offsetLeft = new Vector2(-1000, 0);
            offsetRight = new Vector2(2000, 0);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            lockedTexture = Globals.ContentManager.Load<Texture2D>(@"images\locked");

            if(Globals.Language == "schinese") {
                GameSelectText = "选择游戏";
            }
            // Runs after the language check, so the whole screen is already localized when its
            // entries are created.
            InitializeMenuEntries();
        }

        /// <summary>
        /// Builds the entries, swapping in localized labels, and only then attaches handlers, so
        /// the handlers bind to the entries that are shown.
        /// </summary>
        private void InitializeMenuEntries()
        {
            NinjaPartyEntry = new MenuEntry("Ninja Party Classic");
            NinjaParty2Entry = new MenuEntry("Ninja Party");
            CatchAThiefEntry = new MenuEntry("Catch A Thief");
            DeathRaceEntry = new MenuEntry("Death Race");
            KVNMenuEntry = new MenuEntry("Knights vs. Ninjas");
            AssassinMenuEntry = new MenuEntry("Assassin");
            NinjaBattlegroundEntry = new MenuEntry("Ninja Battle Royale");

            if(Globals.Language == "schinese") {
                NinjaPartyEntry = new MenuEntry("忍者派对 经典版");
                NinjaParty2Entry = new MenuEntry("忍者派对");
                CatchAThiefEntry = new MenuEntry("捉贼行动");
                DeathRaceEntry = new MenuEntry("死亡竞速");
                KVNMenuEntry = new MenuEntry("骑士对忍者");
                AssassinMenuEntry = new MenuEntry("刺客");
                NinjaBattlegroundEntry = new MenuEntry("忍者大逃杀");
            }

            NinjaPartyEntry.Selected += new EventHandler<PlayerIndexEventArgs>(NinjaPartyEntrySelected);
            NinjaParty2Entry.Selected += new EventHandler<PlayerIndexEventArgs>(NinjaParty2EntrySelected);
            CatchAThiefEntry.Selected += new EventHandler<PlayerIndexEventArgs>(CatchAThiefEntrySelected);
            AssassinMenuEntry.Selected += new EventHandler<PlayerIndexEventArgs>(AssassinEntrySelected);
            KVNMenuEntry.Selected += new EventHandler<PlayerIndexEventArgs>(KVNMenuEntrySelected);
            DeathRaceEntry.Selected += new EventHandler<PlayerIndexEventArgs>(DeathRace_Selected);
            NinjaBattlegroundEntry.Selected += NinjaBattlegroundEntrySelected;

            // Clears existing entries before adding the new ones; the add order below gives the
            // menu order, with the classic mode last.
            menuEntries.Clear();

            MenuEntries.Add(NinjaParty2Entry);
            MenuEntries.Add(CatchAThiefEntry);
            MenuEntries.Add(DeathRaceEntry);
            MenuEntries.Add(KVNMenuEntry);
            MenuEntries.Add(AssassinMenuEntry);
            MenuEntries.Add(NinjaBattlegroundEntry);
            MenuEntries.Add(NinjaPartyEntry);
        }

        private void DeathRace_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.DeathRace), e.PlayerIndex);
        }

        private void NinjaPartyEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.NinjaParty), e.PlayerIndex);
        }

        private void NinjaParty2EntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.NinjaParty2), e.PlayerIndex);
        }

        private void NinjaBattlegroundEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.NinjaBattleground), e.PlayerIndex);
        }


        private void CatchAThiefEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.CatchAThief), e.PlayerIndex);
        }

        private void AssassinEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.Assassin), e.PlayerIndex);
        }

        private void KVNMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControllerSelectionScreen(GameMode.KnightsVsNinjas), e.PlayerIndex);
        }

        /// <summary>
        /// Clears the loading fly-away flag, then pushes the previous menu.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            Globals.DoLoadingScreenFlyAway = false;
            base.OnCancel(playerIndex);
            if (fromPlayMenu)
            {
                ScreenManager.AddScreen(new PlayModeMenuScreen(), null);
            }
            else
            {
                ScreenManager.AddScreen(new MainMenuScreen(), null);
            }
        }

        /// <summary>
        /// While a locked entry is highlighted, its label is replaced with the purchase prompt.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (SelectedEntry == AssassinMenuEntry)
            {
                if (AssassinMenuEntry.IsLocked)
                {
                    AssassinMenuEntry.Text = "Buy to unlock";
                }
            }
            if (SelectedEntry == KVNMenuEntry)
            {
                if (KVNMenuEntry.IsLocked)
                {
                    KVNMenuEntry.Text = "Buy to unlock";
                }
            }

            if (SelectedEntry == DeathRaceEntry)
            {
                if (DeathRaceEntry.IsLocked)
                {
                    DeathRaceEntry.Text = "Buy to unlock";
                }
            }
        }

        /// <summary>
        /// Maps the highlighted entry to its mode for the preview thumbnail. It returns false when
        /// no known entry is selected, leaving mode at its NinjaParty2 default.
        /// </summary>
        private bool PreviewMode(out GameMode mode)
        {
            mode = GameMode.NinjaParty2;
            if (SelectedEntry == NinjaParty2Entry)
            {
                mode = GameMode.NinjaParty2;
                return true;
            }
            if (SelectedEntry == CatchAThiefEntry)
            {
                mode = GameMode.CatchAThief;
                return true;
            }
            if (SelectedEntry == DeathRaceEntry)
            {
                mode = GameMode.DeathRace;
                return true;
            }
            if (SelectedEntry == KVNMenuEntry)
            {
                mode = GameMode.KnightsVsNinjas;
                return true;
            }
            if (SelectedEntry == AssassinMenuEntry)
            {
                mode = GameMode.Assassin;
                return true;
            }
            if (SelectedEntry == NinjaBattlegroundEntry)
            {
                mode = GameMode.NinjaBattleground;
                return true;
            }
            if (SelectedEntry == NinjaPartyEntry)
            {
                mode = GameMode.NinjaParty;
                return true;
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            // Squaring makes the slide ease out. At TransitionPosition 0.5 the offset is 0.25, so
            // the left panel sits 250 px left of its rest spot and the preview 500 px right.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            int panelCenterX = 300;
            ScreenManager.SpriteBatch.Begin();

            // A 360 × 540 panel centered on x = 300, spanning 120 to 480.
            Rectangle panelRect = new Rectangle(panelCenterX - 180, 100, 360, 540);
            panelRect.Offset((int)(offsetLeft.X * transitionOffset), (int)(offsetLeft.Y * transitionOffset));
            ScreenManager.SpriteBatch.Draw(panel, panelRect, Color.White);
            Vector2 position = new Vector2(panelCenterX, 180);
            // Using half the string size as origin centers the heading on the position, with
            // scaling applied around that center.
            Vector2 origin = ScreenManager.MenuFont.MeasureString(GameSelectText) / 2;
            Color color = Color.Blue;
            float scale = 1.25f;
            ScreenManager.SpriteBatch.DrawString(ScreenManager.MenuFont, GameSelectText,
                                                 position + offsetLeft * transitionOffset, color,
                                                 0, origin, scale, SpriteEffects.None, 0);

            Rectangle previewRect = new Rectangle(540, 160, 680, 400);
            Rectangle previewInnerRect = new Rectangle(560, 180, 640, 360);
            previewRect.Offset((int)(offsetRight.X * transitionOffset), (int)(offsetRight.Y * transitionOffset));
            previewInnerRect.Offset((int)(offsetRight.X * transitionOffset), (int)(offsetRight.Y * transitionOffset));

            GameMode temp;
            bool renderPreview;
            // The preview frame is drawn only when a mode matches. Its thumbnail is drawn after
            // End, outside this screen's batch, and base.Draw runs last.
            renderPreview = PreviewMode(out temp);
            if (renderPreview)
                ScreenManager.SpriteBatch.Draw(panel, previewRect, Color.White);
            ScreenManager.SpriteBatch.End();
            if (renderPreview)
                InstructionScreens.DrawThumbnail(ScreenManager.SpriteBatch, temp, previewInnerRect);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Stacks entries from y = 275, each centered on x = 300 and moved down by its own height.
        /// X is reset on every entry, so the transition offset doesn't build up: a 200 px entry
        /// rests at x = 200 and is at x = -800 when TransitionPosition is 1.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            Vector2 position = new Vector2(0f, 275f);

            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            int panelCenterX = 300;

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                position.X = panelCenterX - (menuEntry.GetWidth(this) / 2);

                position += offsetLeft * transitionOffset;

                menuEntry.Position = position;
                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }
    }
}
