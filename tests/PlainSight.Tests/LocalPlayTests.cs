/*
 * Drives the whole game through the test harness to check local play: the menus from the main menu
 * to game select and player selection, the rules for joining and teams, how rounds end in the
 * three Ninja Party modes, and the pause menu. Some helpers walk the real menus (ToGameSelect,
 * ToPlayerSelection, PlayThroughMenus). LoadRound instead builds a gameplay screen itself, hands
 * it to LoadingScreen and starts it. Tests then read and write non-public fields by name through
 * reflection. SetOptions writes static game options and is called before any screen opens in the
 * tests that use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static PlainSight.Tests.GameHarness;

namespace PlainSight.Tests
{
    // Local play: game select, player selection, the three Ninja Party modes and the pause menu.
    // The keyboard plays Player One; a gamepad at index 1 plays Player Two.
    public class LocalPlayTests
    {
        // Game select order.
        const int NinjaParty2Entry = 0, KnightsVsNinjasEntry = 3, NinjaBattlegroundEntry = 5, NinjaPartyEntry = 6;

        /// <summary>
        /// Builds a pad state with only the given buttons down and the given value on the left
        /// stick. Called with no arguments it gives a neutral pad with nothing held, which is how
        /// Player Two's input is released.
        /// </summary>
        static GamePadState Pad(Buttons buttons = 0, Vector2 stick = default(Vector2))
        {
            return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(buttons), new GamePadDPad());
        }

        /// <summary>
        /// Writes a non-public field by name, so a test can force a countdown, circle centre or
        /// radius that input could not set quickly.
        /// </summary>
        static void SetField(object o, string name, object value) { FieldOf(o, name).SetValue(o, value); }

        /// <summary>
        /// Reads the gameplay state as text through ToString, so tests compare it with
        /// "Instructions", "Playing" or "Complete".
        /// </summary>
        static string State(GamePlayScreen screen) { return Field<object>(screen, "CurrentGamePlayState").ToString(); }

        /// <summary>
        /// Tests keep this list and assert on it after later input, so they expect it to show
        /// joins, leaves and round resets.
        /// </summary>
        static List<Player> Players(GameScreen screen) { return Field<List<Player>>(screen, "PlayerList"); }

        /// <summary>
        /// True only when the screen is on top and its state is Active, so tests wait until it has
        /// finished coming in before pressing anything.
        /// </summary>
        static bool IsUp(GameHarness game, GameScreen screen)
        {
            return game.Top == screen && screen.ScreenState == ScreenState.Active;
        }

        /// <summary>
        /// Sets the NPC count from the argument and fixes the other options: statues on, one smoke
        /// bomb and a round length of 60.
        /// </summary>
        static void SetOptions(int npcs)
        {
            Globals.OptionNinjaPartyNPCCount = npcs;
            Globals.OptionNinjaPartyStatues = true;
            Globals.OptionNinjaPartySmokeBombs = 1;
            Globals.OptionRoundLength = 60;
        }

        static MenuScreen ToGameSelect(GameHarness game)
        {
            // Pad 1 is set to neutral first, so Player Two holds nothing while the menus load.
            game.Input.Pads[1] = Pad();
            game.ToMainMenu();
            game.Press(Keys.Enter); // Play
            // Waiting for the Active state means the next key press reaches game select and not
            // the main menu as it transitions out.
            game.StepUntil(() => game.Top is GameSelectMenuScreen && game.Top.ScreenState == ScreenState.Active);
            return (MenuScreen)game.Top;
        }

        static ControllerSelectionScreen ToPlayerSelection(GameHarness game, int entry)
        {
            // Presses Down one entry at a time until the highlighted entry is the same object as
            // the entry at the given index. Because it compares against the entry and does not
            // count presses, it works from whatever entry is highlighted at the time.
            while (((MenuScreen)game.Top).SelectedEntry != Field<List<MenuEntry>>(game.Top, "menuEntries")[entry])
                game.Press(Keys.Down);
            // Enter opens the player selection for the highlighted mode, and the wait below
            // returns that screen once it is Active.
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is ControllerSelectionScreen && game.Top.ScreenState == ScreenState.Active);
            return (ControllerSelectionScreen)game.Top;
        }

        // From the main menu through game select and player selection (the keyboard and the pad
        // join, the keyboard starts) past the instructions into the round.
        static GamePlayScreen PlayThroughMenus(GameHarness game, int entry)
        {
            ToGameSelect(game);
            ToPlayerSelection(game, entry);
            // Space from the keyboard joins Player One first, so the keyboard is players[0] in
            // every test that uses this path.
            game.Press(Keys.Space);
            // A on pad 1 joins Player Two.
            game.PressButton(1, Buttons.A);
            // A second Space from the keyboard, with both players in, starts the game.
            game.Press(Keys.Space);
            game.StepUntil(() => game.Top is GamePlayScreen && game.Top.ScreenState == ScreenState.Active);
            GamePlayScreen screen = (GamePlayScreen)game.Top;
            // A round opens in the instructions state; the assert stops the test early if a mode
            // skips it.
            Assert.Equal("Instructions", State(screen));
            // Space dismisses the instructions, and the helper returns only once the state reads
            // "Playing".
            game.Press(Keys.Space);
            game.StepUntil(() => State(screen) == "Playing");
            return screen;
        }

        // Loads a round as the player selection does, for the keyboard and the pad, and starts it.
        static T LoadRound<T>(GameHarness game, Func<List<Player>, T> create) where T : GamePlayScreen
        {
            game.Input.Pads[1] = Pad();
            game.ToMainMenu();
            // Players are created in the order One then Two, matching the keyboard-then-pad order
            // PlayThroughMenus produces.
            T screen = create(new List<Player> { new Player(PlayerIndex.One), new Player(PlayerIndex.Two) });
            LoadingScreen.Load(game.Screens, true, null, screen);
            // Waits until the loaded screen is both on top and Active before dismissing its
            // instructions with Space.
            game.StepUntil(() => IsUp(game, screen));
            game.Press(Keys.Space);
            game.StepUntil(() => State(screen) == "Playing");
            return screen;
        }

        // Steers the pad's player with its stick until it is within reach of the character.
        static void WalkPadTo(GameHarness game, Character walker, Character target, float within)
        {
            // Capped at 1500 steps, so a walker that gets stuck ends the loop and fails the assert
            // below. The loop stops as soon as the distance is within reach, so the vector
            // normalised next is never zero.
            for (int i = 0; i < 1500 && Vector2.Distance(walker.Position, target.Position) > within; i++)
            {
                Vector2 way = target.Position - walker.Position;
                way.Normalize();
                // Y is negated because the stick reads up as positive while world Y grows
                // downward. The octant comment in FaceWithKeys shows this: positive Y there is
                // down.
                game.Input.Pads[1] = Pad(0, new Vector2(way.X, -way.Y));
                game.Step();
            }
            // The stick is released and one more step runs, so the walker has stopped before the
            // distance is checked.
            game.Input.Pads[1] = Pad();
            game.Step();
            // The extra 20 allows for movement during the last step of the loop and the step after
            // release.
            Assert.True(Vector2.Distance(walker.Position, target.Position) <= within + 20);
        }

        // Taps the arrow keys nearest the way to the target, so the keyboard's player faces it.
        static void FaceWithKeys(GameHarness game, Character walker, Character target)
        {
            Vector2 way = target.Position - walker.Position;
            double angle = Math.Atan2(way.Y, way.X);
            // Splits the angle into eight 45° sectors. For a target up and to the left, way
            // (-10,-10) gives atan2 = -3π/4, which rounds to -3; adding 8 gives 5, and 5 % 8 = 5
            // selects Left+Up. Adding 8 keeps negative sectors in range before the modulo, so both
            // π and -π map to 4 (Left).
            int octant = ((int)Math.Round(angle / (Math.PI / 4)) + 8) % 8; // 0 right, 2 down
            Keys[][] keys =
            {
                new[] { Keys.Right }, new[] { Keys.Right, Keys.Down }, new[] { Keys.Down }, new[] { Keys.Left, Keys.Down },
                new[] { Keys.Left }, new[] { Keys.Left, Keys.Up }, new[] { Keys.Up }, new[] { Keys.Right, Keys.Up }
            };
            // The keys are held for one step and then released for one step, so the next press
            // starts with no held keys.
            foreach (Keys k in keys[octant])
                game.Input.Held.Add(k);
            game.Step();
            game.Input.Held.Clear();
            game.Step();
        }

        /// <summary>
        /// Asserts accept either of these two states for an NPC that a strike has hit.
        /// </summary>
        static readonly Character.CharacterState[] Stun = { Character.CharacterState.IsStunning, Character.CharacterState.Stunned };

        static Ninja PlaceNpc(GamePlayScreen screen, Vector2 position)
        {
            // A bare Ninja is placed at the given position and appended to the screen's list of
            // enemies and players, with no other setup.
            Ninja npc = new Ninja();
            npc.Position = position;
            Field<List<Character>>(screen, "EnemiesAndPlayers").Add(npc);
            return npc;
        }

        [Fact]
        public void GameSelectOpensThePlayerSelectionOfEachModeAndCancelsToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                MenuScreen select = ToGameSelect(game);
                // Must follow the order of the game-select entries. The count check below makes
                // sure the menu has no entry this list leaves out.
                GameMode[] modes =
                {
                    GameMode.NinjaParty2, GameMode.CatchAThief, GameMode.DeathRace, GameMode.KnightsVsNinjas,
                    GameMode.Assassin, GameMode.NinjaBattleground, GameMode.NinjaParty
                };
                Assert.Equal(modes.Length, Field<List<MenuEntry>>(select, "menuEntries").Count);
                for (int i = 0; i < modes.Length; i++)
                {
                    ControllerSelectionScreen selection = ToPlayerSelection(game, i);
                    // Each entry must open a player selection whose mode field matches the mode at
                    // that index.
                    Assert.Equal(modes[i], Field<GameMode>(selection, "mode"));
                    // Escape must return to the same game-select instance, so the loop keeps
                    // reusing select.
                    game.Press(Keys.Escape);
                    game.StepUntil(() => IsUp(game, select));
                }

                // Escape on game select returns to the main menu and removes the game-select
                // screen from the screen list.
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active);
                Assert.DoesNotContain(select, game.Screens.GetScreens());
            }
        }

        [Fact]
        public void PlayersJoinLeaveChangeTeamsAndStartOnlyWhenReady()
        {
            using (GameHarness game = new GameHarness())
            {
                // Three NPCs are set here, although the test only checks the players.
                SetOptions(3);
                ToGameSelect(game);
                ControllerSelectionScreen selection = ToPlayerSelection(game, KnightsVsNinjasEntry);
                List<Player> players = Players(selection);
                // A running FadeOutTimer is the sign that the selection has accepted a start, so
                // "not ready" is checked as not running.
                Timer go = Field<Timer>(selection, "FadeOutTimer");

                game.Press(Keys.Space);
                game.PressButton(1, Buttons.A);
                // Players join in the order they pressed. In Knights vs Ninjas the first joiner
                // defaults to Knight and the second to Ninja, each with a different colour.
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, players.Select(p => p.PlayerIndex));
                Assert.Equal(Team.Knight, players[0].Team);
                Assert.Equal(Team.Ninja, players[1].Team);
                Assert.NotEqual(players[0].PlayerColor, players[1].PlayerColor);

                // Both on one team: not ready.
                game.Press(Keys.Right);
                Assert.Equal(Team.Ninja, players[0].Team);
                game.Press(Keys.Space);
                Assert.False(go.Running);

                // DPadLeft moves the pad player from Ninja to Knight, which splits the teams
                // again. B then removes that player, leaving one, so Space still cannot start.
                game.PressButton(1, Buttons.DPadLeft);
                Assert.Equal(Team.Knight, players[1].Team);
                game.PressButton(1, Buttons.B);
                Assert.Single(players);
                game.Press(Keys.Space);
                Assert.False(go.Running);

                // Escape leaves; a free-for-all mode starts with two players.
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is GameSelectMenuScreen && game.Top.ScreenState == ScreenState.Active);
                selection = ToPlayerSelection(game, NinjaParty2Entry);
                // The first Space joins the keyboard. The second, with one player alone, must not
                // start a free-for-all mode.
                game.Press(Keys.Space);
                game.Press(Keys.Space);
                Assert.False(Field<Timer>(selection, "FadeOutTimer").Running);
                game.PressButton(1, Buttons.A);
                // Once the pad has joined, Start from the pad begins the round, and every player
                // in this mode is a Ninja.
                game.PressButton(1, Buttons.Start);
                game.StepUntil(() => game.Top is NinjaParty2GameplayScreen);
                players = Players(game.Top);
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Two }, players.Select(p => p.PlayerIndex));
                Assert.All(players, p => Assert.Equal(Team.Ninja, p.Team));
            }
        }

        [Fact]
        public void NinjaPartyClassicRoundEndsWithTheLastNinjaStandingAndPlaysAgain()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(3);
                GamePlayScreen screen = PlayThroughMenus(game, NinjaPartyEntry);
                List<Player> players = Players(screen);
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;

                // The pad's player walks within 40 of the keyboard's player and strikes with A.
                // This ends the round with the keyboard dead, one point for the pad and one win
                // for it.
                WalkPadTo(game, pad, keyboard, 40);
                game.PressButton(1, Buttons.A);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.False(keyboard.Alive);
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.PlayerCharacter.Score));
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.NinjaPartyWins));

                // A: another round with the same players and their run totals.
                game.Press(Keys.Space);
                // The next round runs on the same screen and player list. Each player gets a new
                // living character, while NinjaPartyWins carries over.
                game.StepUntil(() => State(screen) == "Playing");
                Assert.All(players, p => Assert.True(p.PlayerCharacter.Alive));
                Assert.NotSame(pad, players[1].PlayerCharacter);
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.NinjaPartyWins));
            }
        }

        [Fact]
        public void NinjaPartyRoundEndsWithTheLastNinjaStandingAndGoesToTheMainMenu()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(3);
                GamePlayScreen screen = PlayThroughMenus(game, NinjaParty2Entry);
                List<Player> players = Players(screen);
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;

                // Here the roles are reversed: the pad walks up, the keyboard turns toward it and
                // strikes with Space, so the pad dies and the keyboard's player is CurrentLeader.
                WalkPadTo(game, pad, keyboard, 40);
                FaceWithKeys(game, keyboard, pad);
                game.Press(Keys.Space);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.False(pad.Alive);
                Assert.Same(players[0], Field<Player>(screen, "CurrentLeader"));
                Assert.Equal(new[] { 1, 0 }, players.Select(p => p.NinjaPartyWins));

                // B: the main menu.
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active);
                Assert.DoesNotContain(screen, game.Screens.GetScreens());
            }
        }

        [Fact]
        public void NinjaBattleRoyaleRoundEndsWithTheLastNinjaStanding()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(3);
                GamePlayScreen screen = PlayThroughMenus(game, NinjaBattlegroundEntry);
                List<Player> players = Players(screen);
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;

                // Same duel as in classic mode, with the pad striking. Here B on the pad leaves
                // for the main menu once the round is complete.
                WalkPadTo(game, pad, keyboard, 40);
                game.PressButton(1, Buttons.A);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.False(keyboard.Alive);
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.PlayerCharacter.Score));
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.NinjaPartyWins));

                // B on the pad: the main menu.
                game.PressButton(1, Buttons.B);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active);
            }
        }

        [Fact]
        public void PauseMenuResumesRestartsSavesTheVolumesAndQuits()
        {
            using (GameHarness game = new GameHarness())
            {
                // No NPCs are set, so the test checks the pause menu without NPCs from the
                // options.
                SetOptions(0);
                NinjaPartyGameplayScreen screen = LoadRound(game, players => new NinjaPartyGameplayScreen(players));

                // Escape pauses; the round stands still under the menu.
                game.Press(Keys.Escape);
                PauseMenuScreen pause = game.Screen<PauseMenuScreen>();
                Assert.NotNull(pause);
                game.StepUntil(() => IsUp(game, pause));
                // With the pause menu up, ten steps must leave the countdown unchanged.
                int clock = Field<int>(screen, "CountdownTimer");
                game.Step(10);
                Assert.Equal(clock, Field<int>(screen, "CountdownTimer"));

                // Resume.
                game.Press(Keys.Enter);
                game.StepUntil(() => IsUp(game, screen));
                game.Step(10);
                // After Resume the same ten steps must lower the countdown.
                Assert.True(Field<int>(screen, "CountdownTimer") < clock);

                // Music and Sound down a step each; they are saved when the menu closes.
                game.Press(Keys.Escape);
                pause = game.Screen<PauseMenuScreen>();
                game.StepUntil(() => IsUp(game, pause));
                // From the first entry, two Downs reach Music and Left lowers it one step. One
                // more Down reaches Sound and Left lowers it too, so both read 9.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Left);
                game.Press(Keys.Down);
                game.Press(Keys.Left);
                Assert.Equal(9, Effects.MusicVolume);
                Assert.Equal(9, Effects.SoundVolume);
                // Closing the menu saves the volumes. Both are then set to MaxVolume and reloaded
                // from storage, so reading 9 proves the values came from the save and not from
                // memory.
                game.Press(Keys.Escape);
                game.StepUntil(() => !game.Screens.GetScreens().Contains(pause));
                Effects.MusicVolume = Effects.SoundVolume = Effects.MaxVolume;
                AudioSettings.Load(game.Screens.StorageDevice);
                Assert.Equal(9, Effects.MusicVolume);
                Assert.Equal(9, Effects.SoundVolume);

                // Restart: a fresh round with the full clock.
                Character before = Players(screen)[0].PlayerCharacter;
                clock = Field<int>(screen, "CountdownTimer");
                game.Press(Keys.Escape);
                pause = game.Screen<PauseMenuScreen>();
                game.StepUntil(() => IsUp(game, pause));
                // Restart sits one entry below the first. Afterwards the player has a new
                // character and the countdown is higher than the value read just before.
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.StepUntil(() => IsUp(game, screen));
                Assert.NotSame(before, Players(screen)[0].PlayerCharacter);
                Assert.True(Field<int>(screen, "CountdownTimer") > clock);
                Assert.Equal("Playing", State(screen));

                // Quit (Up wraps to the last entry): the main menu.
                game.Press(Keys.Escape);
                pause = game.Screen<PauseMenuScreen>();
                game.StepUntil(() => IsUp(game, pause));
                // Up from the first entry wraps to the last one, Quit, which goes to the main menu
                // and removes the round.
                game.Press(Keys.Up);
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active);
                Assert.DoesNotContain(screen, game.Screens.GetScreens());
            }
        }

        [Fact]
        public void AStrikeStunsNpcsInItsArcAndReachAndKillsAPlayer()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(0);
                NinjaPartyGameplayScreen screen = LoadRound(game, players => new NinjaPartyGameplayScreen(players));
                List<Player> players = Players(screen);
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;
                // The keyboard's player is placed at (0,100) and the pad's 400 away, out of reach.
                // Pressing Up makes the keyboard's player face up, toward negative Y.
                keyboard.Position = new Vector2(0, 100);
                pad.Position = new Vector2(400, 100);
                game.Press(Keys.Up);
                Vector2 at = keyboard.Position;

                // The reach depends on distance. At about 50 away, 17° off counts and 84° off does
                // not. At 26 away, 113° off counts, while 28 away straight behind does not. 65
                // straight ahead is out of reach.
                Ninja ahead = PlaceNpc(screen, at + new Vector2(15, -48));      // 50 away, 17° off
                Ninja aside = PlaceNpc(screen, at + new Vector2(50, -5));       // 50 away, 84° off
                Ninja tooFar = PlaceNpc(screen, at + new Vector2(0, -65));
                Ninja closeSide = PlaceNpc(screen, at + new Vector2(24, 10));   // 26 away, 113° off
                Ninja closeBehind = PlaceNpc(screen, at + new Vector2(0, 28));
                game.Press(Keys.Space);
                game.StepUntil(() => keyboard.CurrentCharacterState == Character.CharacterState.Stopped, 100);

                Assert.Contains(ahead.CurrentCharacterState, Stun);
                Assert.Contains(closeSide.CurrentCharacterState, Stun);
                Assert.Equal(Character.CharacterState.Stopped, aside.CurrentCharacterState);
                Assert.Equal(Character.CharacterState.Stopped, tooFar.CurrentCharacterState);
                Assert.Equal(Character.CharacterState.Stopped, closeBehind.CurrentCharacterState);
                Assert.True(ahead.Alive);
                // Stunning NPCs does not score, and the stunned NPC is still alive.
                Assert.Equal(0, keyboard.Score);

                // A stunned NPC gets up again; a player struck dies and the striker scores.
                game.StepUntil(() => ahead.CurrentCharacterState == Character.CharacterState.Stopped);
                Assert.True(ahead.Alive);
                // The pad's player is placed 10 left and 40 up, about 41 away and about 14° off
                // the facing. A strike there kills it, ends the round and gives the keyboard's
                // player the win.
                pad.Position = keyboard.Position + new Vector2(-10, -40);
                game.Press(Keys.Space);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.False(pad.Alive);
                Assert.Equal(new[] { 1, 0 }, players.Select(p => p.NinjaPartyWins));
            }
        }

        [Fact]
        public void NinjaPartyClassicIsWonByTouchingAllFiveStatuesAndLostByAllAtTimeOut()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(0);
                NinjaPartyGameplayScreen screen = LoadRound(game, players => new NinjaPartyGameplayScreen(players));
                List<Player> players = Players(screen);
                List<Statue> statues = Field<List<Statue>>(screen, "StatueList");

                // One smoke bomb each.
                Ninja keyboard = (Ninja)players[0].PlayerCharacter;
                // The first Y spends the only smoke bomb, and a second Y leaves the count at 0.
                game.Press(Keys.Y);
                Assert.Equal(0, keyboard.SmokeBombs);
                game.Press(Keys.Y);
                Assert.Equal(0, keyboard.SmokeBombs);

                // Four statues are not enough, and at time-out everyone loses.
                for (int i = 0; i < 4; i++)
                {
                    // Placing the pad's character 10 below a statue for one step counts as
                    // touching it.
                    players[1].PlayerCharacter.Position = statues[i].Position + new Vector2(0, 10);
                    game.Step();
                }
                Assert.Equal("Playing", State(screen));
                // Setting the countdown to 0 forces a time-out. With only four statues touched,
                // neither player scores or wins.
                SetField(screen, "CountdownTimer", 0);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.All(players, p => Assert.Equal(0, p.PlayerCharacter.Score));
                Assert.All(players, p => Assert.Equal(0, p.NinjaPartyWins));

                // The next round starts with no statue found; all five win it.
                game.Press(Keys.Space);
                game.StepUntil(() => State(screen) == "Playing");
                // Before each of the five touches the round is still Playing, so it is the fifth
                // statue that ends it. The pad's player then has a score of 1 and one win.
                for (int i = 0; i < 5; i++)
                {
                    Assert.Equal("Playing", State(screen));
                    players[1].PlayerCharacter.Position = statues[i].Position + new Vector2(0, 10);
                    game.Step();
                }
                game.StepUntil(() => State(screen) == "Complete");
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.PlayerCharacter.Score));
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.NinjaPartyWins));
            }
        }

        [Fact]
        public void NinjaPartyScoresAStatueUnlessItWasTheLastTouchedAndTheLeaderWinsAtTimeOut()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(0);
                NinjaParty2GameplayScreen screen = LoadRound(game, players => new NinjaParty2GameplayScreen(players));
                List<Player> players = Players(screen);
                List<Statue> statues = Field<List<Statue>>(screen, "StatueList");
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;
                Vector2 away = new Vector2(0, 250);

                // The pad touches statue 0, 0, 1, 0, spending two steps on each and then one step
                // away. Its scores go 1, then no change (repeating its last touched statue), then
                // 2, then 3. The keyboard's single touch of statue 2 gives 1, so scores are [1,3]
                // and the pad leads.
                foreach (int statue in new[] { 0, 0, 1, 0 })
                {
                    pad.Position = statues[statue].Position + new Vector2(0, 10);
                    game.Step(2);
                    pad.Position = away;
                    game.Step();
                }
                keyboard.Position = statues[2].Position + new Vector2(0, 10);
                game.Step();
                Assert.Equal(new[] { 1, 3 }, players.Select(p => p.PlayerCharacter.Score));
                Assert.Same(players[1], Field<Player>(screen, "CurrentLeader"));

                // At time-out the leader takes the round's win.
                SetField(screen, "CountdownTimer", 0);
                game.StepUntil(() => State(screen) == "Complete");
                Assert.Equal(new[] { 0, 1 }, players.Select(p => p.NinjaPartyWins));
            }
        }

        [Fact]
        public void NinjaBattleRoyaleCircleKillsThoseOutsideIt()
        {
            using (GameHarness game = new GameHarness())
            {
                SetOptions(0);
                NinjaBattlegroundGameplayScreen screen = LoadRound(game, players => new NinjaBattlegroundGameplayScreen(players));
                List<Player> players = Players(screen);
                Character keyboard = players[0].PlayerCharacter, pad = players[1].PlayerCharacter;
                // The keyboard's player stays at the centre while the pad's player and a placed
                // NPC stand 300 away on either side.
                Ninja npcOutside = PlaceNpc(screen, new Vector2(300, 0));
                keyboard.Position = new Vector2(0, 0);
                pad.Position = new Vector2(-300, 0);
                // Setting the circle's target and radius by hand fixes where the circle ends up.
                SetField(screen, "circleTarget", Vector2.Zero);
                SetField(screen, "radius", 400f); // kills beyond 185 of the centre

                // The round ends with only the keyboard's player alive. The pad's player and the
                // NPC outside the circle are dead, and the win goes to the keyboard.
                game.StepUntil(() => State(screen) == "Complete");
                Assert.True(keyboard.Alive);
                Assert.False(pad.Alive);
                Assert.True(npcOutside.HitPoints <= 0);
                Assert.Equal(new[] { 1, 0 }, players.Select(p => p.NinjaPartyWins));
            }
        }
    }
}
