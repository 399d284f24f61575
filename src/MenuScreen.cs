/*
 * Provides the shared behaviour of menu screens: a list of entries, a selected index that wraps
 * around when the player moves past either end, and sounds on move, select and cancel. Each frame,
 * Update tells every entry whether it is the selected one. Draw first repositions the entries with
 * UpdateMenuEntryLocations, then lets each entry draw itself inside a single sprite batch.
 * Choosing an unlocked entry raises that entry's own selection handler, while cancelling exits the
 * screen unless a subclass overrides OnCancel. LayOutPanel sizes and centres a backing panel
 * around a title and the current entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PlainSight
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : GameScreen
    {
        #region Fields

        protected Texture2D panel;
        protected Texture2D panelshadow;

        /// <summary>
        /// Entry order is both navigation order and drawing order, and selectedEntryIndex indexes
        /// into this list.
        /// </summary>
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Starts at 0, the first entry added, and is kept between 0 and Count - 1 by the
        /// wrap-around in HandleInput.
        /// </summary>
        protected int selectedEntryIndex;

        private string menuTitle;

        #endregion


        #region Properties

        protected IList<MenuEntry> MenuEntries { get { return menuEntries; } }

        public MenuEntry SelectedEntry
        {
            get
            {
                // Needs at least one entry: on an empty list this index lookup throws.
                return menuEntries[selectedEntryIndex];
            }
        }

        public SpriteFont Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }
        /// <summary>
        /// Gives the per-entry line height in LayOutPanel; the title there is measured with the
        /// screen manager's MenuFont instead.
        /// </summary>
        protected SpriteFont font;

        #endregion


        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            Font = Globals.MenuFont;

            // Both transitions last half a second; TransitionPosition, which runs over that time,
            // drives the slide in UpdateMenuEntryLocations.
            TransitionOnTime = TimeSpan.FromSeconds(0.50);
            TransitionOffTime = TimeSpan.FromSeconds(0.50);
        }


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            panel = Globals.ContentManager.Load<Texture2D>("images/panel");
        }

        #endregion

        #region Layout

        /// <summary>
        /// PanelMargin pads all four sides of the content; TitleToEntriesGap is the vertical space
        /// between the title block and the first entry line.
        /// </summary>
        protected const int PanelMargin = 35;
        protected const float TitleToEntriesGap = 52f;

        protected struct PanelLayout
        {
            public Rectangle Bounds;
            public float TitleY;
            public float FirstEntryY;
        }

        /// <summary>
        /// Sizes the panel to the wider of the scaled title and every entry, stacks the title
        /// block, the gap and one line per entry, then centres the result in the viewport.
        /// </summary>
        protected PanelLayout LayOutPanel(string title, float titleScale)
        {
            SpriteFont titleFont = this.ScreenManager.MenuFont;
            Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
            float titleBlock = titleFont.LineSpacing * titleScale;
            float entryBlock = menuEntries.Count * Font.LineSpacing;
            float contentWidth = titleFont.MeasureString(title).X * titleScale;
            for (int i = 0; i < menuEntries.Count; i++)
                contentWidth = Math.Max(contentWidth, menuEntries[i].GetWidth(this));
            float contentHeight = titleBlock + TitleToEntriesGap + entryBlock;
            float panelWidth = contentWidth + PanelMargin * 2;
            float panelHeight = contentHeight + PanelMargin * 2;
            float top = (viewport.Height - panelHeight) / 2f;
            PanelLayout layout;
            // The left edge is half the viewport width minus half the content width minus the
            // margin: with a 1280-wide viewport and content 300 wide, x = 640 - 150 - 35 = 455 and
            // the width is 370.
            layout.Bounds = new Rectangle((int)(viewport.Width / 2 - contentWidth / 2f - PanelMargin),
                                          (int)top, (int)panelWidth, (int)panelHeight);
            // Both Y values are centre lines. Example: title line spacing 40 at scale 1.25 gives
            // titleBlock 50, and four entries at spacing 30 give entryBlock 120. On a 720-high
            // viewport, panelHeight is 222 + 70 = 292 and top is 214, so TitleY = 214 + 35 + 25 =
            // 274 and FirstEntryY = 214 + 35 + 50 + 52 + 15 = 366.
            layout.TitleY = top + PanelMargin + titleBlock / 2f;
            layout.FirstEntryY = top + PanelMargin + titleBlock + TitleToEntriesGap + Font.LineSpacing / 2f;
            return layout;
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // Only an Active screen reacts, so entries cannot be moved through or chosen while the
            // screen slides in or out or is in any other state.
            if (ScreenState != ScreenState.Active)
                return;

            // Move to the previous menu entry?
            if (input.IsMenuUp(ControllingPlayer))
            {
                Effects.AttackSound.Play();
                selectedEntryIndex--;

                // Moving up from the first entry wraps to the last: with five entries, index 0
                // becomes 4.
                if (selectedEntryIndex < 0)
                    selectedEntryIndex = menuEntries.Count - 1;
            }
            // Move to the next menu entry?
            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntryIndex++;
                Effects.AttackSound.Play();
                // Moving down from the last entry wraps to 0. If up and down both register in one
                // call, the two steps cancel out and the index is unchanged.
                if (selectedEntryIndex >= menuEntries.Count)
                    selectedEntryIndex = 0;
            }
            PlayerIndex playerIndex;
            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // The else branch makes select win over cancel when both arrive together. A locked
                // entry swallows the press with no event and no sound.
                if (!SelectedEntry.IsLocked)
                {
                    OnSelectEntry(selectedEntryIndex, playerIndex);
                    // The confirm sound plays after the handler has run.
                    Effects.StunSound.Play();
                }
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                Effects.AttackSound.Play();
                OnCancel(playerIndex);
            }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Forwards the choice to the entry's own Selected handlers; subclasses override this
            // to act before or instead of the entry.
            menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            // The default cancel only exits; PauseMenuScreen overrides it to also resume music.
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            // Has the same signature as the entries' Selected event, so cancel can be attached
            // directly to an entry.
            OnCancel(e.PlayerIndex);
        }


        /// <summary>
        /// Gets the position at which the first menu entry should be drawn.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // start at Y = 275; each X value is generated per entry
            Vector2 position = new Vector2(0f, 275f);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // each entry is to be centered horizontally
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 - menuEntry.GetWidth(this) / 2;

                // Squaring eases the motion. At TransitionPosition 0.5 the factor is 0.25, so
                // entries sit 64 pixels left while transitioning on and 128 pixels right
                // otherwise.
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                // set the entry's position
                menuEntry.Position = position;

                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this);
            }
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // When the screen is not active, no entry is drawn as selected.
                bool isSelected = IsActive && (i == selectedEntryIndex);

                menuEntries[i].Update(this, isSelected, gameTime);
            }
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // make sure our entries are in the right place before we draw them
            UpdateMenuEntryLocations();

            // All entries share one Begin/End pair here, so a subclass that draws its own panel
            // first must end its batch before calling this.
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntryIndex);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            spriteBatch.End();
        }//End Draw


         #endregion
    }
}
