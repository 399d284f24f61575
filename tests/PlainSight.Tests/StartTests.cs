/*
 * Drives the game from its first screen by key presses: the splash screen is on top once settings
 * have loaded, Enter leads to the main menu, and the arrow keys move the menu's selection. Sprite
 * counts from the graphics device's metrics show how much the menu draws while it comes on and
 * once it is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PlainSight.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The device keeps a running sprite count, so one Draw call's sprites are the difference
        /// taken before and after it.
        /// </summary>
        static long SpritesDrawn(GameScreen screen)
        {
            long before = Globals.GraphicsDevice.Metrics.SpriteCount;
            screen.Draw(new GameTime());
            return Globals.GraphicsDevice.Metrics.SpriteCount - before;
        }

        [Fact]
        public void SplashKeyPressLeadsThroughLoadingToMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.StepUntil(() => game.Screens.SettingsLoaded);
                Assert.IsType<SplashScreens>(game.Top);

                // The loading picture flies apart in its ten pieces while the menu comes on, and is gone once it is there.
                game.StepUntil(() => game.Top.ScreenState == ScreenState.Active);
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is MainMenuScreen);
                MainMenuScreen menu = (MainMenuScreen)game.Top;
                Assert.Equal(ScreenState.TransitionOn, menu.ScreenState);
                long comingOn = SpritesDrawn(menu);
                game.StepUntil(() => menu.ScreenState == ScreenState.Active);
                // Ten more sprites are drawn while the menu comes on than once it is active.
                Assert.Equal(10, comingOn - SpritesDrawn(menu));

                Assert.NotNull(game.Screen<MainMenuBackgroundScreen>());
                Assert.Equal("Play", menu.SelectedEntry.Text);
                game.Press(Keys.Down);
                Assert.Equal("Options", menu.SelectedEntry.Text);
                // From Options, one Up goes back to Play and the next wraps past the first entry
                // to Exit.
                game.Press(Keys.Up);
                game.Press(Keys.Up);
                Assert.Equal("Exit", menu.SelectedEntry.Text);
            }
        }
    }
}
