/*
 * Lets the player move and resize the picture rectangle stored in the shared static
 * ViewableRectangle.ZoomedRectangle, then save or cancel the change. The constructor keeps a copy
 * of the rectangle so that cancelling can put it back. HandleInput changes the shared rectangle on
 * every frame from the sticks, D-pad and keys, and can persist it through the storage device. Draw
 * shows a background image and a centred panel of glyph-and-caption prompts, rebuilt each frame to
 * suit the active input device and the language.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight
{
    internal class AdjustmentScreen : GameScreen
    {
        /// <summary>
        /// Copy of the rectangle as it was when the screen was built; Escape or B writes it back.
        /// </summary>
        private Rectangle original;

        private const int GlyphSize = 48;
        private const int GlyphGap = 18;
        /// <summary>
        /// Height of each prompt row; the vertical centring of glyphs and captions depends on it.
        /// </summary>
        private const int PromptSpacing = 58;

        public AdjustmentScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            // Taken before HandleInput's empty-rectangle fallback, so it holds whatever value was
            // there at construction.
            original = ViewableRectangle.ZoomedRectangle;
        }

        public override void HandleInput(InputState input)
        {
            // An empty rectangle is replaced with the back buffer bounds, so the moves and resizes
            // below have a real area to act on.
            if (ViewableRectangle.ZoomedRectangle.IsEmpty)
            {
                ViewableRectangle.ZoomedRectangle = ScreenManager.GraphicsDevice.PresentationParameters.Bounds;
            }
            // Reads ControllingPlayer.Value directly, so the screen must be opened with a
            // controlling player set.
            Vector2 leftStick = input.GetLeftThumbstick(ControllingPlayer.Value);
            Vector2 rightStick = input.GetRightThumbstick(ControllingPlayer.Value);
            // Negated so that pushing the left stick up gives a negative Y, which matches the
            // downward Y axis that Offset uses below.
            leftStick.Y *= -1f;
            rightStick.Y *= 1f;
            if (input.IsNewButtonPress(Buttons.A, ControllingPlayer, out var _) || input.IsNewKeyPress(Keys.Enter, null, out _))
            {
                ViewableRectangle.SaveViewableRectangle(ScreenManager.StorageDevice);
                ExitScreen();
            }
            if (input.IsNewButtonPress(Buttons.B, ControllingPlayer, out var _) || input.IsNewKeyPress(Keys.Escape, null, out _))
            {
                ViewableRectangle.ZoomedRectangle = original;
                ExitScreen();
            }
            // Best fit is computed from the desktop display mode; in windowed mode it is replaced
            // by the picture size placed at the origin.
            if (input.IsNewButtonPress(Buttons.Y, ControllingPlayer, out var _) || input.IsNewKeyPress(Keys.Y, null, out _))
            {
                ViewableRectangle.ZoomedRectangle = ViewableRectangle.BestFit(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height);
                if (Globals.Windowed)
                {
                    ViewableRectangle.ZoomedRectangle = new(0, 0, ScreenManager.PictureWidth, ScreenManager.PictureHeight);
                }
            }
            // Inflate(1,0) lowers X by 1 and adds 2 to the width, then Offset(1,0) restores X.
            // With X=10 and W=100 this becomes X=10, W=102, so the left edge stays put and the
            // rectangle grows to the right.
            if (rightStick.X > 0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Inflate(1, 0);
                ViewableRectangle.ZoomedRectangle.Offset(1, 0);
            }
            if (rightStick.X < -0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Inflate(-1, 0);
                ViewableRectangle.ZoomedRectangle.Offset(-1, 0);
            }
            // The right stick's Y keeps its raw sign, so pushing it up (positive) runs
            // Inflate(0,-1) and then Offset(0,-1), leaving Y unchanged and taking 2 off the
            // height.
            if (rightStick.Y > 0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Inflate(0, -1);
                ViewableRectangle.ZoomedRectangle.Offset(0, -1);
            }
            if (rightStick.Y < -0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Inflate(0, 1);
                ViewableRectangle.ZoomedRectangle.Offset(0, 1);
            }
            // A D-pad press moves one step, while arrow keys and the stick repeat on every frame
            // they are held. With Shift, Offset(-1) followed by Inflate(-1) takes X=10, W=100 to
            // X=10, W=98, so the top-left corner stays fixed. Shift is read only from keyboard
            // state 0.
            if (input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out var _) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Left) || leftStick.X < -0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Offset(-1, 0);
                if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.LeftShift) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.RightShift))
                {
                    ViewableRectangle.ZoomedRectangle.Inflate(-1, 0);
                }
            }
            if (input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out var _) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Right) || leftStick.X > 0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Offset(1, 0);
                if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.LeftShift) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.RightShift))
                {
                    ViewableRectangle.ZoomedRectangle.Inflate(1, 0);
                }
            }
            // Because of the negation above, a left stick Y above 0.5 means the stick is pushed
            // down.
            if (input.IsNewButtonPress(Buttons.DPadDown, ControllingPlayer, out var _) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Down) || leftStick.Y > 0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Offset(0, 1);
                if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.LeftShift) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.RightShift))
                {
                    ViewableRectangle.ZoomedRectangle.Inflate(0, 1);
                }
            }
            if (input.IsNewButtonPress(Buttons.DPadUp, ControllingPlayer, out var _) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.Up) || leftStick.Y < -0.5f)
            {
                ViewableRectangle.ZoomedRectangle.Offset(0, -1);
                if (input.CurrentKeyboardStates[0].IsKeyDown(Keys.LeftShift) || input.CurrentKeyboardStates[0].IsKeyDown(Keys.RightShift))
                {
                    ViewableRectangle.ZoomedRectangle.Inflate(0, -1);
                }
            }
        }

        /// <summary>
        /// A glyph is drawn only when it is non-null; the caption is always drawn.
        /// </summary>
        private struct Prompt
        {
            public Texture2D Glyph;
            public string Caption;

            public Prompt(Texture2D glyph, string caption)
            {
                Glyph = glyph;
                Caption = caption;
            }
        }

        private static bool UsingKeyboard => InputState.KeyboardIsActive;

        /// <summary>
        /// Builds five rows in a fixed order. Captions are in Simplified Chinese when
        /// Globals.Language equals "schinese" and in English otherwise, and the English resize hint
        /// differs between keyboard and gamepad.
        /// </summary>
        private List<Prompt> BuildPrompts()
        {
            bool keyboard = UsingKeyboard;
            bool simplifiedChinese = Globals.Language == "schinese";
            return new() {
                new(keyboard ? ButtonGlyphs.ArrowKeys : ButtonGlyphs.Get(Buttons.LeftStick),
                    simplifiedChinese ? "方向" : "Move the picture"),
                new(keyboard ? ButtonGlyphs.Key(Keys.LeftShift) : ButtonGlyphs.Get(Buttons.RightStick),
                    simplifiedChinese ? "大小" : keyboard ? "Hold, with the arrows, to resize" : "Resize the picture"),
                new(keyboard ? ButtonGlyphs.Key(Keys.Y) : ButtonGlyphs.Get(Buttons.Y),
                    simplifiedChinese ? "自动适配" : "Best fit"),
                new(keyboard ? ButtonGlyphs.Key(Keys.Enter) : ButtonGlyphs.Get(Buttons.A),
                    simplifiedChinese ? "保存" : "Save"),
                new(keyboard ? ButtonGlyphs.Key(Keys.Escape) : ButtonGlyphs.Get(Buttons.B),
                    simplifiedChinese ? "取消" : "Cancel"),
            };
        }

        public override void Draw(GameTime gameTime)
        {
            Texture2D texture = Globals.ContentManager.Load<Texture2D>("images\\adjustscreen");
            SpriteFont font = ScreenManager.GameFont;
            List<Prompt> prompts = BuildPrompts();
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(texture, Vector2.Zero, Color.White);
            float maxWidth = 0;
            for (int index = 0; index < prompts.Count; index++)
            {
                maxWidth = Math.Max(maxWidth, font.MeasureString(prompts[index].Caption).X);
            }
            // Every row shares one left edge, and the widest caption sets the panel width.
            float rowWidth = GlyphSize + GlyphGap + maxWidth;
            float totalHeight = prompts.Count * PromptSpacing;
            // Centres the block on the fixed point (640, 360). With five prompts, totalHeight is
            // 290, so the first row starts at Y=215.
            Vector2 origin = new(640f - rowWidth / 2f, 360f - totalHeight / 2f);
            // The panel extends 30 pixels to each side and 24 pixels above and below the rows.
            Rectangle backing = new((int)(origin.X - 30f), (int)(origin.Y - 24f), (int)(rowWidth + 60f), (int)(totalHeight + 48f));
            // The blank texture is tinted black at 72% opacity to form a translucent backing.
            ScreenManager.SpriteBatch.Draw(Backing, backing, Color.Black * 0.72f);
            for (int index = 0; index < prompts.Count; index++)
            {
                float rowTop = origin.Y + index * PromptSpacing;
                if (prompts[index].Glyph != null)
                {
                    // In a 58-pixel row a 48-pixel glyph leaves 10 pixels, so the offset of 5
                    // centres it vertically.
                    Rectangle image = new((int)origin.X, (int)(rowTop + 5), GlyphSize, GlyphSize);
                    ScreenManager.SpriteBatch.Draw(prompts[index].Glyph, image, Color.White);
                }
                Vector2 size = font.MeasureString(prompts[index].Caption);
                // The caption is centred in its row using its measured height.
                Vector2 position = new(origin.X + GlyphSize + GlyphGap, rowTop + (PromptSpacing - size.Y) / 2f);
                ScreenManager.SpriteBatch.DrawString(font, prompts[index].Caption, position, Color.White);
            }
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Looked up through the content manager each time it is read.
        /// </summary>
        private Texture2D Backing => Globals.ContentManager.Load<Texture2D>("images\\blank");
    }
}
