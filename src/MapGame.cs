/*
 * Sets up the game window, starts the screen manager with a splash screen, and publishes the
 * content manager and sprite batch through Globals for other code to use. Music and instruction
 * images are loaded ahead of time. Each frame, the Steam and network managers are pumped before
 * the components update, and the timer manager runs after them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;


namespace PlainSight
{
    public class MapGame : Game
    {
        private GraphicsDeviceManager graphics;
        private ScreenManager screenManager;

        // Core gameplay files that should be ready instantly
        private static readonly string[] preloadAssets = {
            @"music\MenuMusic",
            @"music\GameplayMusic",
            @"Images\NinjaPartyInstructions",
            @"Images\AssassinInstructions",
            @"Images\CatchAThiefInstructions",
            @"Images\KnightsVsNinjasInstructions",
            @"Images\DeathRaceInstructions"
        };

        // Constructor
        public MapGame()
        {
            Content.RootDirectory = "Content";

            // Setting up the window
            graphics = new GraphicsDeviceManager(this);
            // The back buffer size comes from ScreenManager's constants, so the window matches the
            // resolution that screens lay out against.
            graphics.PreferredBackBufferWidth = ScreenManager.PictureWidth;
            graphics.PreferredBackBufferHeight = ScreenManager.PictureHeight;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            IsMouseVisible = true;
            TextInputEXT.Attach(Window);

            // Initializing the ScreenManager
            screenManager = new ScreenManager(this);
            screenManager.DrawOrder = 1;
            Components.Add(screenManager);

            // Globals must be filled before any screen loads content, because screens such as
            // InstructionsScreen read Globals.ContentManager in LoadContent.
            Globals.ContentManager = Content;
            Globals.SpriteBatch = screenManager.SpriteBatch;
            // Play some music on a loop.
            MediaPlayer.Volume = 1f;
            MediaPlayer.IsRepeating = true;
            // Both songs also appear in preloadAssets. Because ContentManager caches by asset
            // name, the later preload returns these same instances instead of loading them again.
            Effects.GameplayMusic = Globals.ContentManager.Load<Song>(@"music\GameplayMusic");
            Effects.MenuMusic = Globals.ContentManager.Load<Song>(@"music\MenuMusic");


            // The splash screen is queued with no controlling player, so input from any player
            // drives it.
            screenManager.AddScreen(new SplashScreens(), null);
            GamerServicesComponent gamerServices = new GamerServicesComponent(this);
            Components.Add(gamerServices);
        }
        #region Load and Update

        // Preloads the core gameplay files
        protected override void LoadContent()
        {
            foreach (var asset in preloadAssets)
            {
                // Loading as object only warms the ContentManager cache, so later typed Load calls
                // for these names return immediately.
                Content.Load<object>(asset);
            }
        }


        protected override void Update(GameTime gameTime)
        {
            SteamManager.Update();
            NetworkManager.Update();
            // The base update runs every game component, including the screen manager.
            // TimerManager ticks after it, so timers advance after the screens have updated in
            // that frame.
            base.Update(gameTime);
            TimerManager.Instance.Update(gameTime);
        }
        #endregion

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
