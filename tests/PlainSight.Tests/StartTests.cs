using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PlainSight.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashKeyPressLeadsThroughLoadingToMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.StepUntil(() => game.Screens.SettingsLoaded);
                Assert.IsType<SplashScreens>(game.Top);

                MainMenuScreen menu = game.ToMainMenu();

                Assert.NotNull(game.Screen<MainMenuBackgroundScreen>());
                Assert.Equal("Play", menu.SelectedEntry.Text);
                game.Press(Keys.Down);
                Assert.Equal("Options", menu.SelectedEntry.Text);
                game.Press(Keys.Up);
                game.Press(Keys.Up);
                Assert.Equal("Exit", menu.SelectedEntry.Text);
            }
        }
    }
}
