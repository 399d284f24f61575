/*
 * Drives the main menu, its options screen and the screen adjustment through GameHarness with
 * simulated keys, then checks the static settings in Globals, Effects, ViewableRectangle and
 * MediaPlayer along with the shown entry texts. Tick and Hold feed an exact number of 16 ms
 * updates straight to the screen manager, while the harness's Press and Step run whole frames.
 * Static settings stay set between harnesses in one process. The persistence tests therefore
 * overwrite them before starting a second harness on the first one's SaveRoot, so the asserted
 * values can only come from the saved files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace PlainSight.Tests
{
    // The main menu's Options, Adjust Screen, Credits and Exit, driven with the keyboard.
    public class MainMenuTests
    {
        // One update of the screens, 16 ms long, with exactly these keys held; held keys act once
        // an update, so this counts them where a frame of the harness may hold several updates.
        static void Tick(GameHarness game, params Keys[] held)
        {
            // Clearing first releases whatever the previous update held, so the set holds exactly
            // the given keys, and a call with none is a release.
            game.Input.Held.Clear();
            game.Input.Held.UnionWith(held);
            // Only the elapsed 16 ms matters here; the repeat timings in the held-key test are
            // counted in these steps.
            game.Screens.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
        }

        // Holds the keys for that many updates, then lets go for one.
        static void Hold(GameHarness game, int updates, params Keys[] keys)
        {
            // With updates of 1 this is one press followed by one release, so the next Hold starts
            // a fresh press that acts at once.
            for (int i = 0; i < updates; i++)
                Tick(game, keys);
            Tick(game);
        }

        /// <summary>
        /// Options is one Down from the main menu's first entry; the wait lasts until the options
        /// screen is on top and Active, and only then is it returned.
        /// </summary>
        static OptionsMenuScreen ToOptions(GameHarness game)
        {
            game.ToMainMenu();
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is OptionsMenuScreen && game.Top.ScreenState == ScreenState.Active);
            return (OptionsMenuScreen)game.Top;
        }

        static void SelectEntry(GameHarness game, OptionsMenuScreen options, string label)
        {
            // Entry texts carry their value after the label, so the match is by prefix. The cap of
            // 24 presses stops a missing label from looping forever and leaves the assert to fail
            // with the label's name.
            for (int i = 0; i < 24 && !options.SelectedEntry.Text.StartsWith(label); i++)
                game.Press(Keys.Down);
            Assert.StartsWith(label, options.SelectedEntry.Text);
        }

        [Fact]
        public void OptionsChangedAreSavedByBackAndLoadedAtTheNextStart()
        {
            // Kept outside the first using so the second harness can be pointed at the same save
            // folder.
            string root;
            using (GameHarness game = new GameHarness())
            {
                root = game.SaveRoot;
                OptionsMenuScreen options = ToOptions(game);

                // The options screen opens on Music Volume; one Left lowers it by one, here to 9,
                // and MediaPlayer.Volume follows as 9 / 10 = 0.9.
                Hold(game, 1, Keys.Left);
                Assert.Equal(9, Effects.MusicVolume);
                Assert.Equal(0.9f, MediaPlayer.Volume, 3);
                Assert.Equal("Music Volume: 9", options.SelectedEntry.Text);

                SelectEntry(game, options, "Round Timer");
                // One Right adds 30 seconds: 180 becomes 210, shown in minutes and seconds as
                // 3:30.
                Hold(game, 1, Keys.Right);
                Assert.Equal(210, Globals.OptionRoundLength);
                Assert.Equal("Round Timer: 3:30", options.SelectedEntry.Text);

                for (int i = 0; i < 4; i++)
                    game.Press(Keys.Up);
                Assert.Equal("Back", options.SelectedEntry.Text);
                // Leaving by Back is what writes the options; the wait ends only once the options
                // screen has left the stack.
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Screen<OptionsMenuScreen>() == null);
            }

            // Set to other values so the asserts in the next harness pass only if it loaded 210
            // and 9 from the save.
            Globals.OptionRoundLength = 180;
            Effects.MusicVolume = 10;

            using (GameHarness game = new GameHarness(root))
            {
                Assert.Equal(210, Globals.OptionRoundLength);
                Assert.Equal(9, Effects.MusicVolume);
                Assert.Equal(0.9f, MediaPlayer.Volume, 3);
            }
        }

        [Fact]
        public void AdjustScreenMovesResizesSavesAndEscapeRestores()
        {
            string root;
            // Expected end result: ten Left updates move X one unit each from 0 to -10, then five
            // Shift+Down updates grow the height two units each from 720 to 730.
            Rectangle saved = new Rectangle(-10, 0, 1280, 730);
            using (GameHarness game = new GameHarness())
            {
                root = game.SaveRoot;
                OptionsMenuScreen options = ToOptions(game);
                // Empty here means no rectangle has been saved yet.
                Assert.True(ViewableRectangle.ZoomedRectangle.IsEmpty);
                SelectEntry(game, options, "Adjust Screen");
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is AdjustmentScreen);

                // With no saved rectangle the picture fills the window; the arrows move it from there.
                Hold(game, 10, Keys.Left);
                Assert.Equal(new Rectangle(-10, 0, 1280, 720), ViewableRectangle.ZoomedRectangle);
                Hold(game, 5, Keys.LeftShift, Keys.Down);
                Assert.Equal(saved, ViewableRectangle.ZoomedRectangle);
                // The harness's input keeps the same rectangle as its Picture.
                Assert.Equal(saved, game.Input.Picture);

                // Enter keeps the rectangle and returns to options, where Adjust Screen is still
                // selected, so the next Enter reopens it.
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is OptionsMenuScreen && game.Top.ScreenState == ScreenState.Active);
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is AdjustmentScreen);
                // Y puts the picture back to the whole 1280 by 720 window; Escape then restores
                // the rectangle as it was on opening, the saved one.
                game.Press(Keys.Y);
                Assert.Equal(new Rectangle(0, 0, 1280, 720), ViewableRectangle.ZoomedRectangle);
                game.Press(Keys.Escape);
                Assert.Equal(saved, ViewableRectangle.ZoomedRectangle);
                game.StepUntil(() => game.Top is OptionsMenuScreen);
            }

            // Cleared so the next harness's value must come from the save.
            ViewableRectangle.ZoomedRectangle = Rectangle.Empty;

            using (GameHarness game = new GameHarness(root))
            {
                // One frame runs before the checks, so the loaded rectangle is read after startup
                // has applied it.
                game.Step();
                Assert.Equal(saved, ViewableRectangle.ZoomedRectangle);
                Assert.Equal(saved, game.Input.Picture);
            }
        }

        [Fact]
        public void CreditsSlideInAndSelectOrCancelReturnToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToMainMenu();
                // The same round trip runs twice, leaving the credits once with Enter and once
                // with Escape.
                foreach (Keys key in new[] { Keys.Enter, Keys.Escape })
                {
                    // Credits is two Downs from the first entry.
                    game.Press(Keys.Down);
                    game.Press(Keys.Down);
                    Hold(game, 1, Keys.Enter);
                    CreditScreen credits = game.Screen<CreditScreen>();
                    Assert.Equal(ScreenState.TransitionOn, credits.ScreenState);
                    // TransitionPosition falls from 1 as the screen slides in; a couple of updates
                    // after Enter it has moved only a little, so it is still between 0.9 and 0.99.
                    Assert.InRange(credits.TransitionPosition, 0.9f, 0.99f);
                    game.StepUntil(() => credits.ScreenState == ScreenState.Active);

                    game.Press(key);
                    // Ends only when the menu is Active again and the credit screen is gone from
                    // the stack.
                    game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active
                        && game.Screen<CreditScreen>() == null);
                }
            }
        }

        [Fact]
        public void ExitFadesTheScreenAndTheMusicAndClosesTheGame()
        {
            using (GameHarness game = new GameHarness())
            {
                game.ToMainMenu();
                bool closing = false;
                // The flag records the game's Exiting event, so the close can be seen from here.
                game.Game.Exiting += (sender, e) => closing = true;
                float music = MediaPlayer.Volume;
                Assert.True(music > 0);

                // One Up from the first entry selects Exit.
                game.Press(Keys.Up);
                Hold(game, 1, Keys.Enter);
                // Ten more 16 ms updates leave the fade part way: alpha between 0.2 and 0.6, music
                // between 40 and 80 percent of its starting level, and no exit yet.
                for (int i = 0; i < 10; i++)
                    Tick(game);
                QuitScreen quit = game.Screen<QuitScreen>();
                Assert.InRange(quit.TransitionAlpha, 0.2f, 0.6f);
                Assert.InRange(MediaPlayer.Volume, 0.4f * music, 0.8f * music);
                Assert.False(closing);

                // Allows up to 60 frames for the Exiting event; by then the music is silent and
                // stopped.
                game.StepUntil(() => closing, 60);
                Assert.Equal(0f, MediaPlayer.Volume);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            }
        }

        // Each option steps past one end to the other; the yes/no ones flip either way.
        [Fact]
        public void OptionsWrapAtTheirEndsAndResetRestoresTheRecommended()
        {
            // Each row gives an entry's label prefix, a getter and a setter through float, the low
            // and high ends, and the recommended value. For the yes/no rows Low is 1 and High is
            // 0, so the same checks test that Left and Right each flip the value.
            var rows = new List<(string Label, Func<float> Get, Action<float> Set, float Low, float High, float Recommended)>
            {
                ("Round Timer", () => Globals.OptionRoundLength, v => Globals.OptionRoundLength = (int)v, 30, 3600, 180),
                ("Character Speed", () => Globals.OptionVelocityFactor, v => Globals.OptionVelocityFactor = v, 0.1f, 15, 1),
                ("Sniper Reload", () => Globals.OptionSniperShotCooldown, v => Globals.OptionSniperShotCooldown = (int)v, 100, 10000, 900),
                ("Sniper View", () => Globals.OptionSniperRadius, v => Globals.OptionSniperRadius = (int)v, 10, 1000, 100),
                ("Ninja Party - NPC", () => Globals.OptionNinjaPartyNPCCount, v => Globals.OptionNinjaPartyNPCCount = (int)v, 1, 1000, 30),
                ("Ninja Party - Smoke", () => Globals.OptionNinjaPartySmokeBombs, v => Globals.OptionNinjaPartySmokeBombs = (int)v, 0, 1000, 1),
                ("Ninja Party - Statues", () => Globals.OptionNinjaPartyStatues ? 1 : 0, v => Globals.OptionNinjaPartyStatues = v != 0, 1, 0, 1),
                ("Catch A Thief - Coins", () => Globals.OptionCoinCount, v => Globals.OptionCoinCount = (int)v, 1, 1000, 35),
                ("Catch A Thief - NPC", () => Globals.OptionThiefNPCCount, v => Globals.OptionThiefNPCCount = (int)v, 1, 1000, 50),
                ("Thief/Assassin", () => Globals.OptionThiefAssassinShotCount, v => Globals.OptionThiefAssassinShotCount = (int)v, 1, 1000, 3),
                ("Death Race - NPC Count", () => Globals.OptionDeathRaceNPCCount, v => Globals.OptionDeathRaceNPCCount = (int)v, 1, 1000, 20),
                ("Death Race - Sniper", () => Globals.OptionDeathRaceShotCount, v => Globals.OptionDeathRaceShotCount = (int)v, 1, 1000, 1),
                ("Death Race - NPCs Can", () => Globals.OptionDeathRaceAICanRun ? 1 : 0, v => Globals.OptionDeathRaceAICanRun = v != 0, 1, 0, 0),
                ("KvN - Knight", () => Globals.OptionKnightSpeed, v => Globals.OptionKnightSpeed = (int)v, 1, 1200, 50),
                ("KvN - Ninja", () => Globals.OptionNinjaSpeed, v => Globals.OptionNinjaSpeed = (int)v, 1, 1200, 75),
                ("KvN - King", () => Globals.OptionKingSpeed, v => Globals.OptionKingSpeed = (int)v, 1, 1200, 40),
                ("KvN - Queen", () => Globals.OptionQueenSpeed, v => Globals.OptionQueenSpeed = (int)v, 1, 1200, 40),
                ("KvN - Princess", () => Globals.OptionPrincessSpeed, v => Globals.OptionPrincessSpeed = (int)v, 1, 1200, 40),
                ("Assassin - NPC", () => Globals.OptionAssassinNPCCount, v => Globals.OptionAssassinNPCCount = (int)v, 1, 1000, 30),
            };

            using (GameHarness game = new GameHarness())
            {
                OptionsMenuScreen options = ToOptions(game);
                foreach (var row in rows)
                {
                    SelectEntry(game, options, row.Label);
                    // Starting at the low end, one Left must wrap to the high end and one Right
                    // must wrap back.
                    row.Set(row.Low);
                    Hold(game, 1, Keys.Left);
                    Assert.True(row.High == row.Get(), row.Label + " left of " + row.Low + ": " + row.Get());
                    Hold(game, 1, Keys.Right);
                    Assert.True(row.Low == row.Get(), row.Label + " right of " + row.High + ": " + row.Get());
                    // Each row is left on a value other than its recommended one, so the reset has
                    // something to restore. Ninja Party - Statues ends on 0 against a recommended
                    // 1, while Death Race - NPCs Can, whose High of 0 is the recommended value,
                    // ends on its Low of 1.
                    row.Set(row.High == row.Recommended ? row.Low : row.High);
                }

                SelectEntry(game, options, "Reset To Recommended");
                // A single Enter on Reset To Recommended restores every row.
                game.Press(Keys.Enter);
                foreach (var row in rows)
                    Assert.True(row.Recommended == row.Get(), row.Label + " after reset: " + row.Get());
            }
        }

        [Fact]
        public void HeldLeftOrRightRepeatsSoonerTheLongerItIsHeld()
        {
            using (GameHarness game = new GameHarness())
            {
                OptionsMenuScreen options = ToOptions(game);
                SelectEntry(game, options, "Round Timer");

                // At 16 ms an update: at once, after 150 ms twice, then 100 ms twice, then every 50 ms.
                List<int> steps = new List<int>();
                // The expected gaps are 10, 10 and 10 updates (160 ms, the first update past 150
                // ms), then 7 and 7 (112 ms, past 100 ms), then 4 and 4 (64 ms, past 50 ms).
                for (int update = 1; update <= 53; update++)
                {
                    int before = Globals.OptionRoundLength;
                    Tick(game, Keys.Right);
                    if (Globals.OptionRoundLength != before)
                        steps.Add(update);
                }
                Assert.Equal(new[] { 1, 11, 21, 31, 38, 45, 49, 53 }, steps);

                // Letting go starts over: the next press acts at once.
                Tick(game);
                int released = Globals.OptionRoundLength;
                // The release tick before this makes Left a fresh press, which takes one 30-second
                // step off at once.
                Tick(game, Keys.Left);
                Assert.Equal(released - 30, Globals.OptionRoundLength);
            }
        }

        [Fact]
        public void VolumesStayFrom0To10()
        {
            // A fresh folder for each run, so the save file written below is the only one the
            // harness finds.
            string root = Path.Combine(Path.GetTempPath(), "plainsight-tests-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "PlainSight", "HiddenInPlainSight");
            Directory.CreateDirectory(folder);
            // Out-of-range volumes: loading clamps 15 down to 10 and -3 up to 0.
            File.WriteAllText(Path.Combine(folder, "audio.sav"),
                "<AudioSettings><MusicVolume>15</MusicVolume><SoundVolume>-3</SoundVolume></AudioSettings>");

            using (GameHarness game = new GameHarness(root))
            {
                Assert.Equal(10, Effects.MusicVolume);
                Assert.Equal(0, Effects.SoundVolume);

                OptionsMenuScreen options = ToOptions(game);
                // Volumes stop at their ends instead of wrapping like the options rows: Right at
                // 10 stays 10, and Left at 0 stays 0.
                Hold(game, 1, Keys.Right);
                Assert.Equal(10, Effects.MusicVolume);
                Assert.Equal("Music Volume: 10", options.SelectedEntry.Text);
                SelectEntry(game, options, "Sound Volume");
                Hold(game, 1, Keys.Left);
                Assert.Equal(0, Effects.SoundVolume);
                // The sound effects' master volume follows as 0 / 10.
                Assert.Equal(0f, Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume);
            }
        }
    }
}
