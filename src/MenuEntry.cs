using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // Helper class represents a single entry in a MenuScreen. By default this
    // just draws the entry text string, but it can be customized to display menu
    // entries in different ways. This also provides an event that will be raised
    // when the menu entry is selected.
    public class MenuEntry
    {
        // Event raised when the menu entry is selected.
        public event EventHandler<PlayerIndexEventArgs> Selected;

        // Raises the Selected event
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex) 
        {
            if (Selected != null) 
            {
                Selected(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        // Tracks a fading selection effect on the entry.
        // The entries transition out of the selection effect when they are deselected.
        protected float selectionFade;

        // The position at which the entry is drawn. This is set by the MenuScreen
        // each frame in Update.
        protected string text;

        protected Vector2 position;

        protected Color TextColor;
        protected Color SelectedColor;
        protected Color LockedColor;


        #region Properties
        #region Unsorted
        // Gets or sets the text of this menu entry.
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool IsLocked { get { return isLocked; } set { isLocked = value; } }
        protected bool isLocked;

        // Gets or sets the position at which to draw this menu entry.
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }
        #endregion
        #endregion
        #region Initialization

        // Constructs a new menu entry with the specified text.
        public MenuEntry(string text)
        {
            this.text = text;
            TextColor = Color.Black;
            SelectedColor = Color.Red;
            LockedColor = TextColor * 0.5f;
        }

        #endregion
        #region Sort
        // Updates the menu entry.
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);

        }


        // Draws the menu entry. This can be overridden to customize the appearance.
        public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // Draw the selected entry in red, otherwise black.
            Color color = isSelected ? SelectedColor : TextColor;
            if (IsLocked)
            {
                if (isSelected)
                    color = SelectedColor * 0.5f;
                else
                    color = LockedColor;
            }

            double time = gameTime.TotalGameTime.TotalSeconds;

            float pulsate = (float)Math.Sin(time * 6) + 1;

            float scale = 1 + pulsate * 0.05f * selectionFade;


            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.Font;
            Vector2 origin = new Vector2(0f, font.LineSpacing / 2);

            // Draw text, centered on the middle of each line
            spriteBatch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0);
        }


        // Queries how much space this menu entry requires.
        public virtual int GetHeight(MenuScreen screen)
        {
            return screen.Font.LineSpacing;
        }


        // Queries how wide the entry is, used for centering on the screen.
        public virtual int GetWidth(MenuScreen screen)
        {
            return (int)screen.Font.MeasureString(Text).X;
        }

        #endregion
    }
}
