/*
 * Plays whole rounds of each local mode through the real screen stack by scripting keyboard and
 * gamepad input on a GameHarness, then checks scores, states and the shared Globals counters. Play
 * and Go walk the menus the way a player would. State, World and PlayerOf read the gameplay
 * screens' private fields by reflection. Options in Globals are set before Play so that the round
 * is built with them. Every wait goes through StepUntil with a frame limit, so a mode that stalls
 * fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using Xunit;
using static PlainSight.Tests.GameHarness;

namespace PlainSight.Tests
{
    // Catch a Thief, Assassin, Death Race and Knights vs. Ninjas played locally: the keyboard joins on
    // player selection as player One, gamepads 1.. as players Two and up, and the rounds run on the
    // real screens. Characters are put in place by hand to keep the rounds short; the players act
    // through the input.
    public class LocalModesTests
    {
        /// <summary>
        /// The left stick and right trigger are the only analog inputs the tests need; the right
        /// stick and left trigger stay at rest.
        /// </summary>
        static GamePadState Pad(Buttons buttons = 0, Vector2 stick = default(Vector2), float rightTrigger = 0f)
        {
            return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(0f, rightTrigger),
                new GamePadButtons(buttons), new GamePadDPad());
        }

        /// <summary>
        /// Compares by the enum value's name, so the tests need no access to the screen's private
        /// state type.
        /// </summary>
        static string State(GamePlayScreen screen) { return Field<object>(screen, "CurrentGamePlayState").ToString(); }
        /// <summary>
        /// The list holds coins as well as characters, which is why tests filter it with OfType or
        /// IsNPC.
        /// </summary>
        static List<Character> World(GamePlayScreen screen) { return Field<List<Character>>(screen, "EnemiesAndPlayers"); }
        static Player PlayerOf(GamePlayScreen screen, PlayerIndex index)
        {
            // Single throws if no player, or more than one, has the index.
            return Field<List<Player>>(screen, "PlayerList").Single(p => p.PlayerIndex == index);
        }

        // Opens player selection for the mode as game select does; the keyboard joins, then pads 1..pads.
        static T Play<T>(GameHarness game, GameMode mode, int pads) where T : GamePlayScreen
        {
            // Pads get a resting state before the menus run, so the ones used later start from a
            // known state.
            for (int i = 1; i <= pads; i++)
                game.Input.Pads[i] = Pad();
            game.ToMainMenu();
            // Added with PlayerIndex.One in control, the player index the keyboard plays as.
            game.Screens.AddScreen(new ControllerSelectionScreen(mode), PlayerIndex.One);
            game.StepUntil(() => game.Top is ControllerSelectionScreen && game.Top.ScreenState == ScreenState.Active);
            // Space joins the keyboard and each pad's A then joins in pad order; the join order
            // decides the teams, as the swap in the Knights vs. Ninjas test shows.
            game.Press(Keys.Space);
            for (int i = 1; i <= pads; i++)
                game.PressButton(i, Buttons.A);
            return Go<T>(game);
        }

        // Go! on player selection, then Go! on the instructions.
        static T Go<T>(GameHarness game) where T : GamePlayScreen
        {
            game.Press(Keys.Space);
            // The gameplay screen gets up to 900 frames to become active, more than the other
            // waits allow.
            game.StepUntil(() => game.Top is T && game.Top.ScreenState == ScreenState.Active, 900);
            T screen = (T)game.Top;
            game.Press(Keys.Space);
            // The second Space leaves the instructions, and the round counts as started once the
            // private state reads Playing.
            game.StepUntil(() => State(screen) == "Playing", 60);
            return screen;
        }

        [Fact]
        public void CatchAThiefRoundEndsWhenTheThievesHaveEveryCoinAndSwapTeamsReopensPlayerSelection()
        {
            using (GameHarness game = new GameHarness())
            {
                // Two coins and two thief NPCs keep the round small; these options are set before
                // Play builds the round.
                Globals.OptionCoinCount = 2;
                Globals.OptionThiefNPCCount = 2;
                CatchAThiefGameplayScreen screen = Play<CatchAThiefGameplayScreen>(game, GameMode.CatchAThief, 1);
                Player sniper = PlayerOf(screen, PlayerIndex.One), thief = PlayerOf(screen, PlayerIndex.Two);
                // With one pad, the keyboard player is the sniper and the pad player is the thief
                // on the PC team.
                Assert.IsType<Sniper>(sniper.PlayerCharacter);
                Assert.Equal(Team.PC, thief.Team);

                // The coins lie on the thief's way right, far from the sniper; the pad walks over them.
                List<Coin> coins = World(screen).OfType<Coin>().ToList();
                sniper.PlayerCharacter.Position = new Vector2(400, 250);
                thief.PlayerCharacter.Position = new Vector2(-300, 0);
                // Both coins lie to the thief's right, 40 and 80 units away, so holding the stick
                // right reaches them in turn while the sniper is away at (400, 250).
                coins[0].Position = new Vector2(-260, 0);
                coins[1].Position = new Vector2(-220, 0);
                game.Input.Pads[1] = Pad(0, new Vector2(1, 0));
                // Taking the last coin is expected to end play. The stick is released afterwards
                // so it does not carry into what follows.
                game.StepUntil(() => State(screen) != "Playing", 300);
                game.Input.Pads[1] = Pad();
                Assert.Equal(2, thief.PlayerCharacter.Score);
                Assert.Equal(2, Globals.CoinsStolen);
                game.StepUntil(() => State(screen) == "Complete", 300);
                Assert.Equal(1, Globals.RoundsPlayed);

                // Swap teams (X, Y on the keyboard) goes back to player selection for this mode.
                game.Press(Keys.Y);
                game.StepUntil(() => game.Top is ControllerSelectionScreen && game.Top.ScreenState == ScreenState.Active, 600);
                // The selection screen keeps the mode in a private field named mode.
                Assert.Equal(GameMode.CatchAThief, Field<GameMode>(game.Top, "mode"));
            }
        }

        [Fact]
        public void AssassinMarksAVictimThatDiesWhenTheSniperSeesItAndIsShotThenAnotherRound()
        {
            using (GameHarness game = new GameHarness())
            {
                Globals.OptionAssassinNPCCount = 2;
                AssassinGameplayScreen screen = Play<AssassinGameplayScreen>(game, GameMode.Assassin, 1);
                Player sniper = PlayerOf(screen, PlayerIndex.One), assassin = PlayerOf(screen, PlayerIndex.Two);
                Assert.IsType<Assassin>(assassin.PlayerCharacter);

                // The victim's brain is removed and it is stopped so it stays where the assassin
                // is put.
                Character victim = World(screen).First(c => c.IsNPC);
                victim.Brain = null;
                victim.CurrentCharacterState = Character.CharacterState.Stopped;
                assassin.PlayerCharacter.Position = victim.Position = new Vector2(-400, 0);
                sniper.PlayerCharacter.Position = new Vector2(400, 0);
                game.PressButton(1, Buttons.A);
                // After two A presses on the assassin's pad, the test expects the victim marked,
                // one point for the assassin and one assassination counted.
                game.PressButton(1, Buttons.A);
                Assert.True(victim.IsMarkedForDeath);
                Assert.Equal(1, assassin.PlayerCharacter.Score);
                Assert.Equal(1, Globals.AssassinationCount);

                // The victim lives on until the sniper comes within its radius.
                game.Step(30);
                // Thirty frames later, a marked victim far from the sniper is still alive.
                Assert.True(victim.Alive);
                // Holding Left moves the sniper from x = 400 toward the victim at x = -400 until
                // the victim's hit points drop.
                game.Input.Held.Add(Keys.Left);
                game.StepUntil(() => victim.HitPoints <= 0, 300);
                game.Input.Held.Remove(Keys.Left);
                Assert.True((sniper.PlayerCharacter.Position - victim.Position).Length() < Globals.OptionSniperRadius);
                game.StepUntil(() => !victim.Alive, 120);
                // The victim's death is not scored for the sniper.
                Assert.Equal(0, sniper.PlayerCharacter.Score);

                // Space shoots the assassin (and does not pause): the round is over.
                sniper.PlayerCharacter.Position = assassin.PlayerCharacter.Position + new Vector2(10, 10);
                // One step first, so the game sees the moved reticle before Space fires.
                game.Step();
                game.Press(Keys.Space);
                Assert.Null(game.Screen<PauseMenuScreen>());
                Assert.Equal(1, sniper.PlayerCharacter.Score);
                game.StepUntil(() => State(screen) == "Complete", 400);
                Assert.False(assassin.PlayerCharacter.Alive);

                // A (Space): another round with the same players.
                game.Press(Keys.Space);
                // A new round starts within 10 frames. It brings the assassin back to life and
                // refills the sniper's shots from the option.
                game.StepUntil(() => State(screen) == "Playing", 10);
                Assert.Equal(2, Globals.RoundsPlayed);
                Assert.True(assassin.PlayerCharacter.Alive);
                Assert.Equal(Globals.OptionThiefAssassinShotCount, ((Sniper)sniper.PlayerCharacter).ShotCount);
            }
        }

        [Fact]
        public void DeathRaceTheFirstPlayerAcrossTheFinishLineWinsWhileAnotherShoots()
        {
            using (GameHarness game = new GameHarness())
            {
                Globals.OptionDeathRaceNPCCount = 1;
                DeathRaceGameplayScreen screen = Play<DeathRaceGameplayScreen>(game, GameMode.DeathRace, 1);
                Player runner = PlayerOf(screen, PlayerIndex.One), shooter = PlayerOf(screen, PlayerIndex.Two);
                Character npc = World(screen).Single(c => c.IsNPC);
                // The NPC racer runs on DeathRaceAI, while the player's runner has no brain.
                Assert.IsType<DeathRaceAI>(npc.Brain);
                Assert.Null(runner.PlayerCharacter.Brain);
                // The shooter pad has its own DeathRaceSniper loaded with OptionDeathRaceShotCount
                // shots.
                Assert.Equal(Globals.OptionDeathRaceShotCount, shooter.DeathRaceSniper.ShotCount);

                // The pad's reticle on the NPC racer: the trigger spends its one shot on it.
                shooter.DeathRaceSniper.Position = npc.Position + new Vector2(10, 10);
                // The trigger is held for one frame, then released, with the reticle 10 units off
                // the NPC.
                game.Input.Pads[1] = Pad(Buttons.RightTrigger, default(Vector2), 1f);
                game.Step();
                game.Input.Pads[1] = Pad();
                game.Step();
                Assert.True(npc.HitPoints <= 0);
                // Once its shot is spent, the shooter's sniper is removed, leaving the field null.
                Assert.Null(shooter.DeathRaceSniper);

                // The pad's Start still pauses, for the pad's player; B resumes.
                game.PressButton(1, Buttons.Start);
                // Start on pad 1 opens the pause menu for PlayerIndex.Two, the pad's player.
                Assert.Equal(PlayerIndex.Two, game.Screen<PauseMenuScreen>().ControllingPlayer);
                game.StepUntil(() => game.Top is PauseMenuScreen && game.Top.ScreenState == ScreenState.Active, 120);
                game.PressButton(1, Buttons.B);
                game.StepUntil(() => game.Screen<PauseMenuScreen>() == null, 120);

                // The keyboard walks (Space) over the line.
                runner.PlayerCharacter.Position = new Vector2(490, runner.PlayerCharacter.Position.Y);
                game.Input.Held.Add(Keys.Space);
                game.StepUntil(() => State(screen) != "Playing", 200);
                game.Input.Held.Remove(Keys.Space);
                // Space here moves the runner and must not open the pause menu.
                Assert.Null(game.Screen<PauseMenuScreen>());
                // The winner is read from a private nullable field.
                Assert.Equal(PlayerIndex.One, Field<PlayerIndex?>(screen, "RaceWinner"));
                Assert.Equal(1, runner.DeathRaceWins);
                Assert.Equal(0, shooter.DeathRaceWins);

                // No swap teams in a race; B (Escape) leaves for the main menu.
                game.StepUntil(() => State(screen) == "Complete", 300);
                // Y leaves the completed race where it is, as a race has no team swap.
                game.Press(Keys.Y);
                Assert.Equal("Complete", State(screen));
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is MainMenuScreen, 600);
            }
        }

        [Fact]
        public void KnightsVsNinjasNinjasWinWhenTheRoyalsAreDeadAndTheTeamsSwap()
        {
            using (GameHarness game = new GameHarness())
            {
                // Distinct speeds let the check below show that each royal took its own option.
                Globals.OptionKingSpeed = 11;
                Globals.OptionQueenSpeed = 12;
                Globals.OptionPrincessSpeed = 13;
                // Recorded before the round, to show later that a two-player game leaves this stat
                // unchanged.
                int ninjaStat = SteamManager.KvNFourPlayerNinjaVictories;
                KnightsVsNinjasGameplayScreen screen = Play<KnightsVsNinjasGameplayScreen>(game, GameMode.KnightsVsNinjas, 1);
                Player knight = PlayerOf(screen, PlayerIndex.One), ninja = PlayerOf(screen, PlayerIndex.Two);
                Assert.IsType<BlueKnight>(knight.PlayerCharacter);
                Assert.IsType<Ninja>(ninja.PlayerCharacter);
                Character[] royals = { Field<King>(screen, "king"), Field<Queen>(screen, "queen"), Field<Princess>(screen, "princess") };
                Assert.Equal(new float[] { 11, 12, 13 }, royals.Select(r => r.CharacterSpeed));

                // Each royal in turn stands still in front of the ninja, whose A strikes it down.
                foreach (Character royal in royals)
                {
                    royal.Brain = null;
                    royal.CurrentCharacterState = Character.CharacterState.Stopped;
                    ninja.PlayerCharacter.FacingAngle = 0f;
                    // The royal is put 40 units along +x from the ninja, which faces angle 0.
                    royal.Position = ninja.PlayerCharacter.Position + new Vector2(40, 0);
                    game.PressButton(1, Buttons.A);
                    game.StepUntil(() => royal.HitPoints <= 0, 120);
                    // Waiting for the ninja to stop again lets the next A start a fresh attack.
                    game.StepUntil(() => ninja.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped, 120);
                }
                game.StepUntil(() => State(screen) == "Complete", 400);
                Assert.Equal(1, Globals.NinjaScore);
                Assert.Equal(0, Globals.KnightScore);
                Assert.Equal(ninjaStat, SteamManager.KvNFourPlayerNinjaVictories);

                // Swap teams (X): the pad joins first this time, so it guards and the keyboard attacks.
                game.PressButton(1, Buttons.X);
                game.StepUntil(() => game.Top is ControllerSelectionScreen && game.Top.ScreenState == ScreenState.Active, 600);
                // Pad 1 joins before the keyboard this time. The first team, knights, goes to the
                // pad's PlayerIndex.Two, and the ninja goes to the keyboard's PlayerIndex.One.
                game.PressButton(1, Buttons.A);
                game.Press(Keys.Space);
                screen = Go<KnightsVsNinjasGameplayScreen>(game);
                Assert.IsType<Ninja>(PlayerOf(screen, PlayerIndex.One).PlayerCharacter);
                Assert.IsType<BlueKnight>(PlayerOf(screen, PlayerIndex.Two).PlayerCharacter);
            }
        }

        [Fact]
        public void SniperShotsWaitForTheCooldownAndTheLastShotEndsTheSniper()
        {
            using (GameHarness game = new GameHarness())
            {
                Globals.OptionCoinCount = 3;
                Globals.OptionThiefNPCCount = 2;
                Globals.OptionThiefAssassinShotCount = 2;
                // Two shots and a 2000 ms cooldown make the wait between shots measurable in
                // frames.
                Globals.OptionSniperShotCooldown = 2000;
                CatchAThiefGameplayScreen screen = Play<CatchAThiefGameplayScreen>(game, GameMode.CatchAThief, 1);
                Sniper sniper = (Sniper)PlayerOf(screen, PlayerIndex.One).PlayerCharacter;
                Character thief = PlayerOf(screen, PlayerIndex.Two).PlayerCharacter;
                // Coins are excluded so the pick is a character.
                Character npc = World(screen).First(c => c.IsNPC && !(c is Coin));
                npc.Brain = null;
                npc.CurrentCharacterState = Character.CharacterState.Stopped;
                npc.Position = new Vector2(-300, 0);
                thief.Position = new Vector2(300, 0);
                // The reticle sits 10 units off the NPC.
                sniper.Position = npc.Position + new Vector2(10, 10);

                // Y marks the one under the reticle safe, and again clears it.
                game.Press(Keys.Y);
                Assert.True(npc.CharacterMarkedAsSafe);
                game.Press(Keys.Y);
                Assert.False(npc.CharacterMarkedAsSafe);

                // Holding A fires, then waits out the cooldown before the next shot.
                game.Input.Held.Add(Keys.Space);
                // Held Space fires the first shot, taking the count from 2 to 1.
                game.StepUntil(() => sniper.ShotCount == 1, 120);
                Assert.True(npc.HitPoints <= 0);
                // Shooting an NPC scores nothing for the sniper.
                Assert.Equal(0, sniper.Score);
                // With the reticle moved away there is nothing to hit; two frames later the
                // cooldown timer is running and the count is unchanged.
                sniper.Position = new Vector2(0, -300);
                game.Step(2);
                Assert.True(sniper.ShotTimer.Running);
                Assert.Equal(1, sniper.ShotCount);
                // With Space still held, the second shot goes off only after the cooldown.
                game.StepUntil(() => sniper.ShotCount == 0, 300);
                game.Input.Held.Remove(Keys.Space);
                Assert.Null(game.Screen<PauseMenuScreen>());

                // Out of shots the sniper is out, and with it the round.
                game.StepUntil(() => !sniper.Alive, 200);
                game.StepUntil(() => State(screen) == "Complete", 300);
                Assert.True(thief.Alive);
            }
        }

        [Fact]
        public void ACollectedCoinStaysUntilASniperSeesItAndSnipersCollectNone()
        {
            using (GameHarness game = new GameHarness())
            {
                Globals.OptionCoinCount = 2;
                // No thief NPCs, so the thief player is the only one who can collect.
                Globals.OptionThiefNPCCount = 0;
                CatchAThiefGameplayScreen screen = Play<CatchAThiefGameplayScreen>(game, GameMode.CatchAThief, 1);
                Character sniper = PlayerOf(screen, PlayerIndex.One).PlayerCharacter;
                Character thief = PlayerOf(screen, PlayerIndex.Two).PlayerCharacter;
                List<Coin> coins = World(screen).OfType<Coin>().ToList();
                // Putting the thief on coin 0 collects it within two frames.
                coins[0].Position = thief.Position = new Vector2(-300, 0);
                coins[1].Position = new Vector2(300, 0);
                sniper.Position = new Vector2(300, -300);
                game.Step(2);
                Assert.True(coins[0].Collected);
                Assert.Equal(1, thief.Score);

                // Unseen, the collected coin stays; a sniper on the other coin neither takes nor hides it.
                sniper.Position = coins[1].Position;
                // Ninety frames with the sniper standing on the other coin.
                game.Step(90);
                Assert.Contains(coins[0], World(screen));
                Assert.False(coins[1].Collected);
                // A sniper over an uncollected coin does not start that coin's visibility timer.
                Assert.False(coins[1].SniperVisibilityTimer.Running);

                // Seen within the sniper radius, the collected coin fades out and is gone.
                sniper.Position = coins[0].Position + new Vector2(Globals.OptionSniperRadius - 10, 0);
                game.Step(2);
                Assert.True(coins[0].SniperVisibilityTimer.Running);
                game.StepUntil(() => !World(screen).Contains(coins[0]), 90);
                // One coin is still out, so play goes on.
                Assert.Equal("Playing", State(screen));
            }
        }

        [Fact]
        public void DeathRaceNpcsRunOnlyWithTheOptionAndAnNpcAcrossFirstLeavesNoWinner()
        {
            using (GameHarness game = new GameHarness())
            {
                Globals.OptionDeathRaceAICanRun = false;
                // Without the option, a new AI gets a run position of 10000.
                Assert.Equal(10000, new DeathRaceAI().RunPosition);

                Globals.OptionDeathRaceAICanRun = true;
                Globals.OptionDeathRaceNPCCount = 1;
                DeathRaceGameplayScreen screen = Play<DeathRaceGameplayScreen>(game, GameMode.DeathRace, 1);
                Character npc = World(screen).Single(c => c.IsNPC);
                DeathRaceAI ai = (DeathRaceAI)npc.Brain;
                // With the option, the run position falls between 100 and 899.
                Assert.InRange(ai.RunPosition, 100, 899);

                // Past its run position the NPC runs for the line.
                ai.RunPosition = 400;
                // Run position 400 with the NPC already at x = 420 puts it past the point where it
                // starts running.
                npc.Position = new Vector2(420, npc.Position.Y);
                game.StepUntil(() => State(screen) != "Playing", 120);
                // Running leaves the velocity factor at 1.2, and the race ends with the NPC at x
                // 540 or more.
                Assert.Equal(1.2f, npc.VelocityFactor);
                Assert.True(npc.Position.X >= 540f);
                // An NPC crossing first ends the race with no winner and no wins for either
                // player.
                Assert.Null(Field<PlayerIndex?>(screen, "RaceWinner"));
                Assert.Equal(0, PlayerOf(screen, PlayerIndex.One).DeathRaceWins + PlayerOf(screen, PlayerIndex.Two).DeathRaceWins);
            }
        }

        [Fact]
        public void KnightsVsNinjasANinjaOnlyStunsAKnightAndKnightsWinByKillingTheNinjas()
        {
            using (GameHarness game = new GameHarness())
            {
                KnightsVsNinjasGameplayScreen screen = Play<KnightsVsNinjasGameplayScreen>(game, GameMode.KnightsVsNinjas, 1);
                Character knight = PlayerOf(screen, PlayerIndex.One).PlayerCharacter;
                Character ninja = PlayerOf(screen, PlayerIndex.Two).PlayerCharacter;
                ninja.Position = new Vector2(-100, 0);
                ninja.FacingAngle = 0f;
                knight.Position = new Vector2(-80, 0); // within both reaches of a strike
                // A 300 ms stun keeps the wait for recovery short.
                knight.StunDurationOverrideMilliseconds = 300;

                // The pad's A is the ninja's strike on the knight 20 units to its right.
                game.PressButton(1, Buttons.A);
                game.StepUntil(() => knight.CurrentCharacterState == Character.CharacterState.Stunned, 240);
                Assert.True(knight.Alive);
                // Stunned but unhurt: the knight keeps its full hit points.
                Assert.Equal(knight.MaxHitPoints, knight.HitPoints);
                game.StepUntil(() => knight.CurrentCharacterState == Character.CharacterState.Stopped, 300);

                // The knight's sword (Space) kills the ninja player: the knights win.
                knight.FacingAngle = MathHelper.Pi;
                game.Press(Keys.Space);
                Assert.Null(game.Screen<PauseMenuScreen>());
                game.StepUntil(() => State(screen) != "Playing", 300);
                Assert.False(ninja.Alive);
                Assert.Equal(1, knight.Score); // one hit a swing
                Assert.Equal(1, Globals.KnightScore);
                Assert.Equal(0, Globals.NinjaScore);
            }
        }

        [Fact]
        public void AFourPlayerKnightsVsNinjasResultReachesTheStatsOnlyOnceTheyHaveArrived()
        {
            using (GameHarness game = new GameHarness())
            {
                // A round length of 1 lets the timer end the round.
                Globals.OptionRoundLength = 1;
                FieldInfo received = typeof(SteamManager).GetField("ValidStatsReceived", BindingFlags.NonPublic | BindingFlags.Static);
                // Marks the stats as not yet received, so the first round's result is expected not
                // to reach them.
                received.SetValue(null, false);
                int before = SteamManager.KvNFourPlayerKnightVictories;
                KnightsVsNinjasGameplayScreen screen = Play<KnightsVsNinjasGameplayScreen>(game, GameMode.KnightsVsNinjas, 3);
                // Teams alternate in join order: keyboard, pad 1, pad 2, pad 3.
                Assert.Equal(new[] { Team.Knight, Team.Ninja, Team.Knight, Team.Ninja },
                    Field<List<Player>>(screen, "PlayerList").Select(p => p.Team));

                // Time is up: the knights win, but no stats have come yet.
                game.StepUntil(() => State(screen) == "Complete", 400);
                Assert.Equal(1, Globals.KnightScore);
                Assert.Equal(before, SteamManager.KvNFourPlayerKnightVictories);

                // Delivering a successful stats callback makes the next result count.
                SteamManager.OnUserStatsReceived(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
                // Space starts another round, as in the Assassin test.
                game.Press(Keys.Space);
                game.StepUntil(() => State(screen) == "Complete", 400);
                Assert.Equal(2, Globals.KnightScore);
                Assert.Equal(before + 1, SteamManager.KvNFourPlayerKnightVictories);
                int stored;
                // The stored stat is expected to match the value on SteamManager.
                SteamUserStats.GetStat("KvNFourPlayerKnightVictories", out stored);
                Assert.Equal(before + 1, stored);
            }
        }
    }
}
