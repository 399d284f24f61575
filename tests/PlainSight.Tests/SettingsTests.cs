/*
 * Checks that the round, audio and zoom settings written through the harness's storage device are
 * read back when a new harness starts on the same save root, and that a save file that can't be
 * parsed leaves the current values as they are.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace PlainSight.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsSavedThroughTheSaveDeviceComeBackAtTheNextStart()
        {
            // The root is kept so that the second harness reads the same saved files.
            string root;
            using (GameHarness game = new GameHarness())
            {
                root = game.SaveRoot;
                Globals.OptionRoundLength = 60;
                Globals.OptionNinjaPartyStatues = false;
                Effects.MusicVolume = 3;
                ViewableRectangle.ZoomedRectangle = new Rectangle(10, 20, 640, 360);
                GameSettings.Save(game.Screens.StorageDevice);
                AudioSettings.Save(game.Screens.StorageDevice);
                ViewableRectangle.SaveViewableRectangle(game.Screens.StorageDevice);
            }

            // Every value is changed between the two harnesses, so the asserts can only pass if
            // starting up loaded the saved ones.
            Globals.OptionRoundLength = 180;
            Globals.OptionNinjaPartyStatues = true;
            Effects.MusicVolume = 10;
            ViewableRectangle.ZoomedRectangle = Rectangle.Empty;

            using (GameHarness game = new GameHarness(root))
            {
                Assert.True(game.Screens.SettingsLoaded);
                Assert.Equal(60, Globals.OptionRoundLength);
                Assert.False(Globals.OptionNinjaPartyStatues);
                Assert.Equal(3, Effects.MusicVolume);
                Assert.Equal(new Rectangle(10, 20, 640, 360), ViewableRectangle.ZoomedRectangle);
            }
        }

        [Fact]
        public void AnUnreadableSaveLeavesTheDefaults()
        {
            using (GameHarness game = new GameHarness())
            {
                // A single byte under each file name is not a readable save; round length is set
                // to 180 just before loading, so an unchanged 180 shows that the load set nothing.
                game.Screens.StorageDevice.Save("HiddenInPlainSight", "settings.sav", s => s.WriteByte(42));
                game.Screens.StorageDevice.Save("HiddenInPlainSight", "rectangle.sav", s => s.WriteByte(42));
                Globals.OptionRoundLength = 180;
                GameSettings.Load(game.Screens.StorageDevice);
                ViewableRectangle.LoadViewableRectangle(game.Screens.StorageDevice);

                Assert.Equal(180, Globals.OptionRoundLength);
                // The zoom rectangle is expected to be empty after the unreadable rectangle file.
                Assert.Equal(Rectangle.Empty, ViewableRectangle.ZoomedRectangle);
            }
        }
    }
}
