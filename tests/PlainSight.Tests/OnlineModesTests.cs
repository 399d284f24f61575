/*
 * Runs end-to-end checks of online play between this test process, which hosts, and a second game
 * process driven through OnlineSession. The host is stepped frame by frame through GameHarness
 * with pressed or held keys. The peer gets text commands, and the tests read its state from the
 * status strings it reports and from named values such as scores, wins and kvn. Every test uses
 * the helpers in a fixed order: Open, ToGameSelect, any option overrides, PickMode, Start, then
 * the mode's actions and usually SameResult. The static NetworkManager, Globals options and Steam
 * stats are shared state that both the helpers and the asserts read.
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
    // The online modes between two games: this one hosts, a PlainSight.Peer process joins (see
    // OnlineSession). The host's options keep the rounds short (they reach the peer with the round);
    // the players act through the real screens, and each round must end the same in both games.
    public class OnlineModesTests
    {
        // Two games share this machine: this one draws one frame in four, which its rounds do not need.
        class SkipDraws : GameComponent
        {
            /// <summary>
            /// Counts Update calls since the component was added; it only grows.
            /// </summary>
            int frame;
            public SkipDraws(Game game) : base(game) { }
            /// <summary>
            /// SuppressDraw skips this frame's Draw, so with counts 1, 2 and 3 no frame is drawn
            /// and count 4 draws, one frame in four.
            /// </summary>
            public override void Update(GameTime gameTime) { if (++frame % 4 != 0) Game.SuppressDraw(); }
        }

        static OnlineSession Open()
        {
            OnlineSession online = new OnlineSession();
            // Added as a component so its Update runs each frame next to the game's own
            // components.
            online.Game.Game.Components.Add(new SkipDraws(online.Game.Game));
            return online;
        }

        /// <summary>
        /// Reads the round's state field through the harness's Field helper and compares it as
        /// text, so callers test against names such as "Instructions", "Playing" or "Complete".
        /// </summary>
        static string State(GamePlayScreen round) { return Field<object>(round, "CurrentGamePlayState").ToString(); }
        /// <summary>
        /// Mine and Theirs take the list's first entry as this game's player and the second as the
        /// peer's.
        /// </summary>
        static List<Player> Players(GamePlayScreen round) { return Field<List<Player>>(round, "PlayerList"); }
        static Character Mine(GamePlayScreen round) { return Players(round)[0].PlayerCharacter; }
        static Character Theirs(GamePlayScreen round) { return Players(round)[1].PlayerCharacter; }

        // Hosts from the play menu; the peer joins by invite; both walk into the ready circle and
        // the lobby's countdown takes both to the online game select. Then sets the host's options
        // for short rounds: no NPCs, statues or smoke bombs, a minute.
        static void ToGameSelect(OnlineSession online)
        {
            GameHarness game = online.Game;
            // Enter on the main menu opens the play mode menu; Down then Enter picks its second
            // entry, and the wait ends only once the lobby is on top and NetworkManager reports
            // online.
            game.ToMainMenu();
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is LobbyScreen && NetworkManager.IsOnline);

            // The lobby id goes to the peer as an unsigned decimal string after +connect_lobby, so
            // the peer's process joins this exact lobby.
            online.StartPeer("keyboard", "+connect_lobby", ((ulong)NetworkManager.LobbyId).ToString());
            // The peer must be past its splash screens before its Enter is sent, or the press
            // would be spent there.
            online.WaitForPeer("top=SplashScreens/Active");
            online.Peer.Send("press Enter");
            online.WaitForPeer("net=InLobby");
            // The host must see both players before it can look up the remote one with Single,
            // which throws unless exactly one non-local player exists.
            game.StepUntil(() => NetworkManager.Players.Count == 2);
            NetworkPlayer remote = NetworkManager.Players.Single(p => !p.IsLocal);

            // The peer walks into the ready circle by holding D; the key is released only once the
            // host sees it ready, so the peer stops walking before the host moves.
            online.Peer.Send("hold D");
            game.StepUntil(() => remote.IsReady, 1200);
            online.Peer.Send("release D");
            // The host's own walk uses the harness's held keys, cleared once ready so the host
            // does not keep walking on the next screen.
            game.Input.Held.Add(Keys.D);
            game.StepUntil(() => NetworkManager.LocalPlayer.IsReady, 1200);
            game.Input.Held.Clear();
            // The lobby countdown needs more frames than the default wait, hence the limit of
            // 1200.
            game.StepUntil(() => game.Top is OnlineGameSelectScreen && game.Top.ScreenState == ScreenState.Active, 1200);
            online.WaitForPeer("top=OnlineGameSelectScreen/Active");

            // The host's options (set once the game has loaded its settings).
            Globals.OptionNinjaPartyNPCCount = 0;
            Globals.OptionNinjaPartyStatues = false;
            Globals.OptionNinjaPartySmokeBombs = 0;
            // Tests that need other values set them after this call and before PickMode, so the
            // changed options still travel with the round.
            Globals.OptionRoundLength = 60;
        }

        // The host highlights the mode (the peer's menu follows) and picks it: both choose teams.
        static void PickMode(OnlineSession online, int index, string entry)
        {
            GameHarness game = online.Game;
            // Each Down moves the host's highlight one entry; index 3 lands on Knights_vs._Ninjas
            // and index 6 on Ninja_Party_Classic, as the tests use them.
            for (int i = 0; i < index; i++)
                game.Press(Keys.Down);
            // Waiting for the peer's highlighted entry proves the host's highlight reached the
            // peer before the host presses Enter.
            online.WaitForPeer("entry=" + entry);
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is OnlineTeamSelectScreen);
            online.WaitForPeer("top=OnlineTeamSelectScreen");
        }

        // Both ready in team select: the host's countdown starts the round's screen in both games;
        // the instructions wait for both players' Go, then the round plays.
        static T Start<T>(OnlineSession online) where T : GamePlayScreen
        {
            GameHarness game = online.Game;
            // Both players ready with Space; the host's countdown then pushes the round screen of
            // type T in both games.
            game.Press(Keys.Space);
            online.Peer.Send("press Space");
            game.StepUntil(() => game.Top is T && State((T)game.Top) == "Instructions", 1200);
            T round = (T)game.Top;
            online.WaitForPeer("round=Instructions");

            // The host says Go alone and 60 frames pass; the state must still read Instructions,
            // which shows the round waits for the peer's Go.
            game.Press(Keys.Space);
            game.Step(60);
            Assert.Equal("Instructions", State(round));   // the peer has not said Go
            online.Peer.Send("press Space");
            // Only after the peer's Space does the host's round switch to Playing.
            game.StepUntil(() => State(round) == "Playing", 1200);
            online.WaitForPeer("round=Playing");
            return round;
        }

        // The round ends in both games with the host's result.
        static void SameResult(OnlineSession online, GamePlayScreen round)
        {
            online.Game.StepUntil(() => State(round) == "Complete", 1200);
            online.WaitForPeer("round=Complete");
            // Scores are joined in player list order, host first, and must match the peer's text
            // exactly, for example "1,0".
            Assert.Equal(string.Join(",", Players(round).Select(p => p.PlayerCharacter.Score)), online.Peer["scores"]);
            // Each player's two win counters are summed so one comparison covers whichever mode's
            // counter the round raised.
            Assert.Equal(string.Join(",", Players(round).Select(p => p.NinjaPartyWins + p.DeathRaceWins)), online.Peer["wins"]);
            // The knight and ninja totals are compared as "knights:ninjas".
            Assert.Equal(Globals.KnightScore + ":" + Globals.NinjaScore, online.Peer["kvn"]);
        }

        // The peer's character, as this game sees it, stands where the peer has it.
        static void PeerSettles(OnlineSession online, Character theirs)
        {
            // Starting from NaN makes the first comparison false, since NaN never equals itself,
            // so at least two frames are checked before the character counts as still.
            Vector2 last = new Vector2(float.NaN);
            online.Game.StepUntil(() =>
            {
                // Still means the same position as the previous frame and the Stopped state;
                // movement alone or the state alone is not enough.
                bool still = theirs.Position == last && theirs.CurrentCharacterState == Character.CharacterState.Stopped;
                last = theirs.Position;
                return still;
            });
            // Ten more frames give the settled position time before the caller reads it.
            online.Game.Step(10);
        }

        // The host's ninja steps up to the peer's, facing it from above or below.
        static void FaceFromNear(OnlineSession online, GamePlayScreen round)
        {
            GameHarness game = online.Game;
            Character mine = Mine(round), theirs = Theirs(round);
            PeerSettles(online, theirs);
            Vector2 victim = theirs.Position;
            // The host approaches from the side it is already on: a smaller Y means above the
            // victim.
            bool fromAbove = mine.Position.Y < victim.Y;
            // The target is 40 units above or below the victim on the same X, close enough to
            // strike from.
            OnlineLobbyTests.WalkTo(game, mine, new Vector2(victim.X, victim.Y + (fromAbove ? -40 : 40)));
            // Two frames of S (down) or W (up) turn the host toward the victim; the harness keys
            // are then cleared so it does not walk into the victim.
            game.Input.Held.Add(fromAbove ? Keys.S : Keys.W);
            game.Step(2);
            game.Input.Held.Clear();
            game.Step();
            Assert.InRange(mine.FacingAngle, 0f, MathHelper.TwoPi);
        }

        [Fact]
        public void GameSelectAndTeamSelectFollowTheHost()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                PickMode(online, 3, "Knights_vs._Ninjas");
                // After the mode is picked, the host is on the knights and the peer on the ninjas.
                game.StepUntil(() => NetworkManager.Players.Select(p => p.Team).SequenceEqual(new[] { Team.Knight, Team.Ninja }));

                // The peer switches to the knights: one side is empty, so the host cannot ready.
                online.Peer.Send("press Left");
                // The peer's Left moves it to the knights, leaving the ninja side empty.
                game.StepUntil(() => NetworkManager.Players[1].Team == Team.Knight);
                game.Press(Keys.Space);
                game.Step(10);
                Assert.False(NetworkManager.LocalPlayer.IsReady);
                // The host's Right moves it to the ninjas; the peer must then report the same
                // teams, host first.
                game.Press(Keys.Right);
                game.StepUntil(() => NetworkManager.LocalPlayer.Team == Team.Ninja);
                online.WaitForPeer("teams=Ninja;Knight");

                // Back: both to game select, and from there both to the lobby.
                game.Press(Keys.Escape);
                // The first Escape goes back to game select, where the host and the peer must both
                // be active before the second Escape.
                game.StepUntil(() => game.Top is OnlineGameSelectScreen && game.Top.ScreenState == ScreenState.Active);
                online.WaitForPeer("top=OnlineGameSelectScreen/Active");
                game.Press(Keys.Escape);
                // The second Escape returns to the lobby with both players still in the session.
                game.StepUntil(() => game.Top is LobbyScreen && game.Top.ScreenState == ScreenState.Active, 1200);
                online.WaitForPeer("top=LobbyScreen");
                Assert.True(NetworkManager.IsOnline);
                Assert.Equal(2, NetworkManager.Players.Count);
            }
        }

        [Fact]
        public void NinjaPartyTheHostsStrikeKillsThePeerAndAgainPlaysAnotherRound()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                PickMode(online, 0, "Ninja_Party");
                OnlineNinjaParty2Screen round = Start<OnlineNinjaParty2Screen>(online);

                FaceFromNear(online, round);
                game.Press(Keys.Space);
                // The host's strike kills the peer's ninja within 600 frames.
                game.StepUntil(() => !Theirs(round).Alive, 600);
                online.WaitForPeer("kinds=Ninja,Ninja_dead");
                SameResult(online, round);
                // The first player in the list is the host, whose Ninja Party win count is now
                // one.
                Assert.Equal(1, Players(round)[0].NinjaPartyWins);

                // Again: the host's new round starts in both games.
                game.Press(Keys.Space);
                // Space on the complete round starts another; the peer's ninja must be alive again
                // in the host's game.
                game.StepUntil(() => State(round) == "Playing" && Theirs(round).Alive);
                online.WaitForPeer("round=Playing");
                // The peer's kinds report must no longer show the dead form it reported after the
                // strike.
                online.WaitForPeer("kinds=Ninja,Ninja ");
            }
        }

        [Fact]
        public void NinjaPartyClassicTheHostsOptionsSmokeBombsAndTheClockReachThePeer()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                // Set after ToGameSelect so they override its values: one smoke bomb and a
                // four-second round.
                Globals.OptionNinjaPartySmokeBombs = 1;
                Globals.OptionRoundLength = 4;
                PickMode(online, 6, "Ninja_Party_Classic");
                OnlineNinjaPartyScreen round = Start<OnlineNinjaPartyScreen>(online);

                // The peer tries two smoke bombs but has the one the host's options give: this game
                // gets one throw and plays it on the peer's ninja.
                List<Character.CharacterState> throws = new List<Character.CharacterState>();
                // Records the peer's character state each time a smoke bomb message arrives, so
                // the test counts throws and sees what this game plays for each.
                Action<NetMessageType, Steamworks.CSteamID, byte[]> seen = (type, sender, data) =>
                {
                    if (type == NetMessageType.GameSmokeBomb)
                        throws.Add(Theirs(round).CurrentCharacterState);
                };
                NetworkManager.MessageReceived += seen;
                online.Peer.Send("press Y");
                // The first Y must produce a message before the second is tried.
                game.StepUntil(() => throws.Count == 1);
                // Sixty frames after each press leave time for any second message to arrive.
                game.Step(60);
                online.Peer.Send("press Y");
                game.Step(60);
                // The handler is removed from the static event so it does not outlive this test.
                NetworkManager.MessageReceived -= seen;
                // Exactly one message arrived, and with it the peer's ninja was throwing a smoke
                // bomb.
                Assert.Equal(new[] { Character.CharacterState.ThrowingSmokeBomb }, throws);
                SameResult(online, round);
                // Nobody scored; the four-second clock ended the round.
                Assert.Equal("0,0", online.Peer["scores"]);
            }
        }

        [Fact]
        public void NinjaBattleRoyaleThePeersStrikeIsDecidedByTheHost()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                PickMode(online, 5, "Ninja_Battle_Royale");
                OnlineNinjaBattlegroundScreen round = Start<OnlineNinjaBattlegroundScreen>(online);

                // The host stands to the right of the peer's ninja; the peer turns right and strikes.
                Character mine = Mine(round), theirs = Theirs(round);
                PeerSettles(online, theirs);
                // The host stands 40 units to the right of the peer's ninja.
                OnlineLobbyTests.WalkTo(game, mine, theirs.Position + new Vector2(40, 0));
                float x = theirs.Position.X;
                online.Peer.Send("hold D");
                // The peer holds D until the host sees it move more than 2 units right, which
                // turns it toward the host.
                game.StepUntil(() => theirs.Position.X > x + 2);
                online.Peer.Send("release D");
                PeerSettles(online, theirs);
                online.Peer.Send("press Space");
                // The peer's strike must kill the host's ninja in the host's game.
                game.StepUntil(() => !mine.Alive, 600);
                SameResult(online, round);
                // The win goes to the second player, the peer.
                Assert.Equal("0,1", online.Peer["wins"]);
            }
        }

        [Fact]
        public void CatchAThiefTheHostsSniperShootsThePeersThief()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                // No thief NPCs, so the only thief is the peer's character.
                Globals.OptionThiefNPCCount = 0;
                Globals.OptionCoinCount = 3;
                PickMode(online, 1, "Catch_A_Thief");
                OnlineCatchAThiefScreen round = Start<OnlineCatchAThiefScreen>(online);
                Assert.IsType<Sniper>(Mine(round));
                // The peer reports the host's character as a sniper too.
                online.WaitForPeer("kinds=Sniper,");

                PeerSettles(online, Theirs(round));
                // The sniper walks onto the thief's position before firing with Space.
                OnlineLobbyTests.WalkTo(game, Mine(round), Theirs(round).Position);
                game.Press(Keys.Space);
                game.StepUntil(() => !Theirs(round).Alive, 600);
                SameResult(online, round);
                // The shot gives the host, first in the list, one point.
                Assert.Equal("1,0", online.Peer["scores"]);
            }
        }

        [Fact]
        public void AssassinThePeerMovesAndTheClockEndsTheRound()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                Globals.OptionAssassinNPCCount = 2;
                Globals.OptionRoundLength = 5;
                PickMode(online, 4, "Assassin");
                OnlineAssassinScreen round = Start<OnlineAssassinScreen>(online);
                // The peer plays the assassin in this round.
                Assert.IsType<Assassin>(Theirs(round));

                Character theirs = Theirs(round);
                PeerSettles(online, theirs);
                float x = theirs.Position.X;
                online.Peer.Send("hold A");
                // The peer holds A until the host sees it move more than 20 units left; no kill
                // follows, so the five-second clock ends the round.
                game.StepUntil(() => theirs.Position.X < x - 20);
                online.Peer.Send("release A");
                SameResult(online, round);
            }
        }

        [Fact]
        public void DeathRaceTheHostsRacerCrossesTheLineFirst()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                Globals.OptionDeathRaceNPCCount = 0;
                // Zero NPCs and a velocity factor of 4 shorten the race.
                Globals.OptionVelocityFactor = 4f;
                PickMode(online, 2, "Death_Race");
                OnlineDeathRaceScreen round = Start<OnlineDeathRaceScreen>(online);

                // The host holds W until the round leaves Playing, then lets go.
                game.Input.Held.Add(Keys.W);
                game.StepUntil(() => State(round) != "Playing", 1200);
                game.Input.Held.Clear();
                SameResult(online, round);
                // The host, first in the list, has the win.
                Assert.Equal("1,0", online.Peer["wins"]);
            }
        }

        [Fact]
        public void KnightsVsNinjasTheClockGivesTheKnightsTheRoundAndTeamsSwap()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                // A three-second round that nobody fights, so the clock decides it.
                Globals.OptionRoundLength = 3;
                PickMode(online, 3, "Knights_vs._Ninjas");
                OnlineKnightsVsNinjasScreen round = Start<OnlineKnightsVsNinjasScreen>(online);
                // The host is the blue knight and the peer's report shows the same pair.
                Assert.IsType<BlueKnight>(Mine(round));
                online.WaitForPeer("kinds=BlueKnight,Ninja ");

                // The Steam stat is read before the result so the assert below can show the round
                // left it unchanged.
                int stat = SteamManager.KvNFourPlayerKnightVictories;
                SameResult(online, round);
                // The knights have one round and the ninjas none, in both games.
                Assert.Equal("1:0", online.Peer["kvn"]);
                Assert.Equal(stat, SteamManager.KvNFourPlayerKnightVictories);   // as locally, only a 2 v 2 counts

                // Swap teams: both back in team select, on the other sides.
                game.Press(Keys.Y);
                game.StepUntil(() => game.Top is OnlineTeamSelectScreen, 1200);
                online.WaitForPeer("top=OnlineTeamSelectScreen");
                online.WaitForPeer("teams=Ninja;Knight");
                // The host now sees itself on the ninjas and the peer on the knights.
                game.StepUntil(() => NetworkManager.Players.Select(p => p.Team).SequenceEqual(new[] { Team.Ninja, Team.Knight }));
            }
        }

        [Fact]
        public void PauseMenuRestartsForAllAndThePeerLeaves()
        {
            using (OnlineSession online = Open())
            {
                GameHarness game = online.Game;
                ToGameSelect(online);
                PickMode(online, 6, "Ninja_Party_Classic");
                OnlineNinjaPartyScreen round = Start<OnlineNinjaPartyScreen>(online);

                // The host pauses, resumes, pauses, turns the music down and up and restarts: a new
                // round in both games.
                game.Press(Keys.Escape);
                // The first Escape opens the pause menu and the second closes it, proving resume
                // works before pausing again.
                game.StepUntil(() => game.Top is OnlinePauseMenuScreen && game.Top.ScreenState == ScreenState.Active);
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Screen<OnlinePauseMenuScreen>() == null);
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is OnlinePauseMenuScreen && game.Top.ScreenState == ScreenState.Active);
                // Kept so the restart can be detected by a new character object in the same round
                // screen.
                Character before = Mine(round);
                int music = Effects.MusicVolume;
                // Two Downs reach the music entry, where Left lowers the volume by one and Right
                // restores it.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Left);
                Assert.Equal(music - 1, Effects.MusicVolume);
                game.Press(Keys.Right);
                Assert.Equal(music, Effects.MusicVolume);
                // Up moves from music to Restart, checked by the entry's text before Enter.
                game.Press(Keys.Up);
                Assert.Equal("Restart", ((MenuScreen)game.Top).SelectedEntry.Text);
                game.Press(Keys.Enter);
                // A restart keeps the same screen on top but replaces the host's character, and
                // the round is Playing again.
                game.StepUntil(() => game.Top == round && Mine(round) != before);
                Assert.Equal("Playing", State(round));

                // The peer pauses and leaves: out of the session, and the host, alone, too.
                online.Peer.Send("press Escape");
                online.WaitForPeer("top=OnlinePauseMenuScreen/Active");
                // Three Downs move the peer's highlight to Leave; six host frames between sends
                // keep the host stepping while the peer handles each press.
                for (int i = 0; i < 3; i++)
                {
                    online.Peer.Send("press Down");
                    game.Step(6);
                }
                online.WaitForPeer("entry=Leave");
                online.Peer.Send("press Enter");
                // Leaving takes the peer offline and back to its play mode menu.
                online.WaitForPeer("net=Offline");
                online.WaitForPeer("top=PlayModeMenuScreen");
                // The host, left alone, also returns to the play mode menu and is offline.
                game.StepUntil(() => game.Top is PlayModeMenuScreen, 1200);
                Assert.False(NetworkManager.IsOnline);
            }
        }
    }
}
