/*
 * Owns the picture's render target, the fonts and the save device, all made in LoadContent, which
 * also loads the game, audio and viewable-rectangle settings before loading the screens already on
 * the stack. Screens added later load in AddScreen once Initialize has run. Each Update gives the
 * shared InputState the window's picture rectangle, reads input once and walks the stack from the
 * top. Each Draw renders the screens into the 1280x720 target and then stretches that target over
 * the same rectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;

namespace PlainSight
{
    // Holds the stack of screens: updates them all, routes input to the top active one and draws
    // them bottom to top. The screens draw a 1280x720 picture that is shown in
    // ViewableRectangle.ZoomedRectangle, or over the whole window while that is empty.
    public class ScreenManager : DrawableGameComponent
    {
        public const int PictureWidth = 1280;
        public const int PictureHeight = 720;

        /// <summary>
        /// Bottom screen first, top screen last; Draw walks it in this order and Update from the
        /// end.
        /// </summary>
        private readonly List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Working copy for one Update pass, consumed from its end; RemoveScreen also drops screens
        /// from it, so a screen removed during the pass is not updated again that frame.
        /// </summary>
        private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();
        /// <summary>
        /// The one InputState passed to HandleInput; at most one screen receives it per frame.
        /// </summary>
        private InputState input = new InputState();
        private bool isInitialized;
        private Texture2D blankTexture;
        private RenderTarget2D picture;

        public SpriteBatch SpriteBatch { get; private set; }
        public SpriteFont GameFont { get; private set; }
        public SpriteFont MenuFont { get; private set; }
        public IAsyncSaveDevice StorageDevice { get; private set; }
        public bool SettingsLoaded { get; private set; }

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Set after base.Initialize, which in XNA's DrawableGameComponent runs LoadContent;
            // from here on AddScreen loads each new screen itself instead of leaving it to the
            // loop in LoadContent.
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            // Shares the device and fonts through Globals; Windowed is taken once, from whether
            // the device starts full screen.
            Globals.GraphicsDevice = GraphicsDevice;
            Globals.Windowed = !GraphicsDevice.PresentationParameters.IsFullScreen;
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            GameFont = Globals.GameFont = Game.Content.Load<SpriteFont>("fonts/gamefont");
            MenuFont = Globals.MenuFont = Game.Content.Load<SpriteFont>("fonts/menufont");
            Globals.InstructionFont = Game.Content.Load<SpriteFont>("fonts/instructionfont");
            blankTexture = Game.Content.Load<Texture2D>("images/blank");
            // The target is always 1280x720, so screens draw in picture coordinates whatever the
            // window size; PreserveContents keeps what was drawn if the target is bound again.
            picture = new RenderTarget2D(GraphicsDevice, PictureWidth, PictureHeight, false,
                SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);

            // Saves go under PlainSight in the local application data folder; the Create option
            // makes that data folder if it is missing.
            StorageDevice = new FileSaveDevice(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "PlainSight"));
            // The three loads run in this order, and SettingsLoaded turns true only after all of
            // them return; an exception from any leaves it false.
            GameSettings.Load(StorageDevice);
            AudioSettings.Load(StorageDevice);
            ViewableRectangle.LoadViewableRectangle(StorageDevice);
            SettingsLoaded = true;

            foreach (GameScreen screen in screens)
                screen.LoadContent();
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
                screen.UnloadContent();
        }

        // Where the picture is shown in the window.
        private Rectangle PictureRectangle
        {
            get
            {
                if (ViewableRectangle.ZoomedRectangle.IsEmpty)
                    return GraphicsDevice.PresentationParameters.Bounds;
                return ViewableRectangle.ZoomedRectangle;
            }
        }

        public override void Update(GameTime gameTime)
        {
            Globals.GameIsActive = Game.IsActive;
            // InputState scales the mouse through this rectangle, so it is refreshed every frame
            // and follows window resizes and zoom changes.
            input.Picture = PictureRectangle;
            input.Update();

            // Screens may add or remove screens while they update, so work from a copy.
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            // With the window inactive this starts true, so no screen gets HandleInput this frame,
            // though every screen is still updated.
            bool otherScreenHasFocus = !Game.IsActive;
            bool coveredByOtherScreen = false;

            while (screensToUpdate.Count > 0)
            {
                // Taking from the end visits the top screen first.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Example with the stack [gameplay, pause popup]: the popup is updated with both
                // flags false, takes the input and, being a popup, leaves coveredByOtherScreen
                // false; gameplay is then updated with otherScreenHasFocus true and
                // coveredByOtherScreen false. Screens in TransitionOff or Hidden change neither
                // flag.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // The first active screen takes the input.
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }

                    // A screen that is not a popup covers the screens beneath it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(picture);
            GraphicsDevice.Clear(Color.Black);

            // ToArray copies the list, so a screen that adds or removes screens while drawing does
            // not disturb the loop.
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;
                screen.Draw(gameTime);
            }

            // Back on the back buffer, the picture is stretched to PictureRectangle with linear
            // filtering; Opaque blending ignores its alpha, and anything outside the rectangle
            // stays black.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            SpriteBatch.Draw(picture, PictureRectangle, Color.White);
            SpriteBatch.End();
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer = null)
        {
            // IsExiting is cleared, so a screen that was exited before starts out not exiting when
            // added again.
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;

            // Screens added before the graphics device exists load once it does (LoadContent).
            if (isInitialized)
                screen.LoadContent();

            // Added on top, so it is the first screen updated on the next Update.
            screens.Add(screen);
        }

        // Removes the screen at once; ExitScreen transitions it off first.
        public void RemoveScreen(GameScreen screen)
        {
            // Unloads only after Initialize, matching AddScreen, which loads only then.
            if (isInitialized)
                screen.UnloadContent();

            screens.Remove(screen);
            screensToUpdate.Remove(screen);
        }

        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        // Darkens the whole picture: 0 leaves it, 1 makes it black.
        public void FadeBackBufferToBlack(float alpha)
        {
            // Uses its own Begin and End in picture coordinates, so a screen calls it from Draw
            // outside any open batch while the picture target is bound; an alpha of 0.5 lays black
            // at half opacity under the default alpha blending.
            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, PictureWidth, PictureHeight), Color.Black * alpha);
            SpriteBatch.End();
        }
    }
}
