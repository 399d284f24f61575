/*
 * Runs online tests between this process's game and a second game, a PlainSight.Peer child process
 * driven through its standard input and watched through the lines it prints. PeerProcess gathers
 * those lines on the output-reading thread under a lock and keeps the latest report, whose
 * space-separated name=value fields the tests query. OnlineSession unlocks online play, registers
 * NetworkManager's Steam callbacks once per process and keeps the game acting focused. On Dispose
 * it quits the peer, leaves the lobby and disposes the harness. Tests step this game with
 * StepUntil on conditions over the peer's report or NetworkManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlainSight.Peer;
using SDL3;
using Steamworks;
using Xunit;
using static PlainSight.Tests.GameHarness;

namespace PlainSight.Tests
{
    // The other player of an online test: a PlainSight.Peer process (its commands and report are
    // described at the top of tests/PlainSight.Peer/Program.cs). It shares the test's X display.
    public sealed class PeerProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Every line the peer has printed. It is written on the output-reading thread and read
        /// from the test's, so each access takes the lock.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        /// <summary>
        /// Stays empty until the first report, so until then Shows is false and field lookups
        /// return null.
        /// </summary>
        private string report = "";

        public PeerProcess(params string[] args)
        {
            // The peer executable is expected beside the test assemblies.
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "PlainSight.Peer"));
            start.UseShellExecute = false;
            // Standard input carries the commands given to Send; standard output is read line by
            // line below.
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // ArgumentList passes each argument as its own entry, so "+connect_lobby" and the
            // lobby id stay separate.
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) =>
            {
                // Null data marks the end of the output stream, once the peer has closed it.
                if (e.Data == null)
                    return;
                lock (lines)
                {
                    lines.Add(e.Data);
                    if (e.Data.StartsWith("report "))
                        report = e.Data;
                }
            };
            // Starts the asynchronous reads that raise OutputDataReceived; without it no lines
            // arrive.
            process.BeginOutputReadLine();
        }

        public string Report
        {
            get { lock (lines) return report; }
        }

        // Whether the latest report holds the text ("top=LobbyScreen/Active", "net=InLobby").
        public bool Shows(string text)
        {
            // The leading space ties the match to the start of a field, and a prefix is enough:
            // "top=OnlineGameSelectScreen" matches "top=OnlineGameSelectScreen/Active". A trailing
            // space, as in "players=X! ", requires the field to end there.
            return Report.Contains(" " + text);
        }

        // Whether any line printed so far holds the text.
        public bool Printed(string text)
        {
            lock (lines)
                return lines.Any(l => l.Contains(text));
        }

        public bool Printed(Regex pattern)
        {
            lock (lines)
                return lines.Any(l => pattern.IsMatch(l));
        }

        // A field of the latest report.
        public string this[string field]
        {
            // Splits the latest report at spaces and returns the value after "field=" from the
            // first field with that name, or null if none has it. Values can hold no spaces, which
            // is why names appear with underscores.
            get { return Report.Split(' ').Where(f => f.StartsWith(field + "=")).Select(f => f.Substring(field.Length + 1)).FirstOrDefault(); }
        }

        // Where the peer's lobby shows the player's ninja (NetworkPlayer.Name).
        public Vector2 AvatarPosition(string name)
        {
            // An avatar's value reads "x,y,state", and float.Parse reads the coordinates.
            string[] fields = Avatar(name).Split(',');
            return new Vector2(float.Parse(fields[0]), float.Parse(fields[1]));
        }

        public string AvatarState(string name)
        {
            return Avatar(name).Split(',')[2];
        }

        private string Avatar(string name)
        {
            // In the report, names have underscores for spaces and are followed by "@"; Single
            // throws unless exactly one avatar has that prefix.
            string prefix = name.Replace(' ', '_') + "@";
            return this["avatars"].Split(';').Single(a => a.StartsWith(prefix)).Substring(prefix.Length);
        }

        public void Send(string command)
        {
            process.StandardInput.WriteLine(command);
        }

        public void Dispose()
        {
            // If the peer has already gone, sending "quit" can throw; the catch lets Dispose still
            // reach the kill below.
            try
            {
                Send("quit");
                process.WaitForExit(5000);
            }
            catch (Exception)
            {
            }
            if (!process.HasExited)
                process.Kill(true);
            process.Dispose();
        }
    }

    // This process's game with online play unlocked (test code alone may), and the peer.
    public sealed class OnlineSession : IDisposable
    {
        /// <summary>
        /// Static, so only the first session in the test run registers the callbacks.
        /// </summary>
        private static bool callbacksRegistered;

        /// <summary>
        /// Built as the session is constructed, before the constructor body unlocks online play.
        /// </summary>
        public readonly GameHarness Game = new GameHarness();
        public PeerProcess Peer;

        // X gives the focus to one window of the display; both games play as if they had it.
        private class KeepFocus : GameComponent
        {
            /// <summary>
            /// UpdateOrder -1 runs this ahead of components left at the default order 0.
            /// </summary>
            public KeepFocus(Game game) : base(game) { UpdateOrder = -1; }
            public override void Update(GameTime gameTime) { PeerDriver.KeepActive(Game); }
        }

        // Online play as if bought.
        public static void Unlock()
        {
            typeof(OnlineAccess).GetProperty("IsUnlocked").SetValue(null, true);
        }

        public OnlineSession()
        {
            Unlock();
            // Program.Main runs NetworkManager.Init once a process; here the harness ran it while
            // locked. The Steam callbacks it registers stay for the process, so only once.
            if (!callbacksRegistered)
                NetworkManager.Init(new string[0]);
            callbacksRegistered = true;
            Game.Game.Components.Add(new KeepFocus(Game.Game));
        }

        public PeerProcess StartPeer(params string[] args)
        {
            Peer = new PeerProcess(args);
            return Peer;
        }

        // Runs this game's frames until the peer's report holds the text.
        public void WaitForPeer(string text, int maxFrames = 1200)
        {
            Game.StepUntil(() => Peer.Shows(text), maxFrames);
        }

        public void Dispose()
        {
            // The peer is told to quit before this game leaves the lobby and its harness is
            // disposed.
            if (Peer != null)
                Peer.Dispose();
            NetworkManager.LeaveLobby();
            Game.Dispose();
        }
    }

    public class OnlineLobbyTests
    {
        static void ToPlayMenu(GameHarness game)
        {
            // Coming from the splash, Enter on the main menu's first entry opens the Play menu;
            // otherwise the game is taken to be on its way there already, as after leaving a
            // lobby.
            if (game.Screen<SplashScreens>() != null)
            {
                game.ToMainMenu();
                game.Press(Keys.Enter);
            }
            game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
        }

        // Play menu, its entry at index, then the lobby screen.
        static LobbyScreen OpenLobby(GameHarness game, int entry)
        {
            ToPlayMenu(game);
            for (int i = 0; i < entry; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            game.StepUntil(() => game.Top is LobbyScreen && game.Top.ScreenState == ScreenState.Active);
            return (LobbyScreen)game.Top;
        }

        static LobbyScreen Host(GameHarness game)
        {
            LobbyScreen lobby = OpenLobby(game, 1);
            // Waits until NetworkManager reports being online, not only until the lobby screen
            // shows.
            game.StepUntil(() => NetworkManager.IsOnline);
            return lobby;
        }

        // Characters as typed into the window.
        static void Type(GameHarness game, string text)
        {
            // The window's text input hook is found by reflection and called once for each
            // character; one frame then lets the screen take them in.
            MethodInfo onTextInput = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (char character in text)
                onTextInput.Invoke(game.Game.Window, new object[] { new TextInputEventArgs(character) });
            game.Step();
        }

        static void PasteWithCtrlV(GameHarness game)
        {
            // Control is held only around the V press.
            game.Input.Held.Add(Keys.LeftControl);
            game.Press(Keys.V);
            game.Input.Held.Remove(Keys.LeftControl);
        }

        /// <summary>
        /// Reads the private field by reflection and returns its name, such as "Active" or
        /// "Failed".
        /// </summary>
        static string LobbyState(LobbyScreen lobby)
        {
            return typeof(LobbyScreen).GetField("CurrentLobbyState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lobby).ToString();
        }

        /// <summary>
        /// Searches the lobby's Avatars for the one whose NetPlayer has that Steam id and returns
        /// its Character, or null if there is none.
        /// </summary>
        static Character Ninja(LobbyScreen lobby, CSteamID player)
        {
            foreach (object avatar in Field<IEnumerable>(lobby, "Avatars"))
                if (((NetworkPlayer)avatar.GetType().GetField("NetPlayer").GetValue(avatar)).SteamId == player)
                    return (Character)avatar.GetType().GetField("Character").GetValue(avatar);
            return null;
        }

        static NetworkPlayer Remote()
        {
            // Single throws unless exactly one player is not local.
            return NetworkManager.Players.Single(p => !p.IsLocal);
        }

        // Walks the local ninja with the keys, one axis after the other, until it is within two
        // units of the point.
        internal static void WalkTo(GameHarness game, Character ninja, Vector2 point)
        {
            // X is walked first with D or A, then Y with S or W. An axis already within two units
            // is skipped, and each walk stops two units short: a walk to X = 330 from 300 ends
            // once X reaches 328.
            for (int axis = 0; axis < 2; axis++)
            {
                Func<float> at = () => axis == 0 ? ninja.Position.X : ninja.Position.Y;
                float to = axis == 0 ? point.X : point.Y;
                if (Math.Abs(at() - to) <= 2)
                    continue;
                bool forward = to > at();
                Keys key = axis == 0 ? (forward ? Keys.D : Keys.A) : (forward ? Keys.S : Keys.W);
                game.Input.Held.Add(key);
                game.StepUntil(() => forward ? at() >= to - 2 : at() <= to + 2, 1200);
                game.Input.Held.Remove(key);
                // The frame after the key is let go lets the ninja stop before the next axis.
                game.Step();
            }
        }

        // The peer from its start to its play menu.
        static void PeerToPlayMenu(OnlineSession online)
        {
            online.WaitForPeer("top=SplashScreens/Active");
            online.Peer.Send("press Enter");
            online.WaitForPeer("top=MainMenuScreen/Active");
            online.Peer.Send("press Enter");
            online.WaitForPeer("top=PlayModeMenuScreen/Active");
        }

        static ulong PeerHosts(OnlineSession online)
        {
            online.StartPeer("keyboard");
            PeerToPlayMenu(online);
            online.Peer.Send("press Down");
            // The report writes the selected entry with underscores for spaces; Enter is sent only
            // once Host Online Game is selected.
            online.WaitForPeer("entry=Host_Online_Game");
            online.Peer.Send("press Enter");
            online.WaitForPeer("host=True");
            // The peer's lobby field holds the lobby id in decimal, the same code that hosting
            // copies.
            return ulong.Parse(online.Peer["lobby"]);
        }

        // The peer started by the invite's argument: past its splash the main menu joins.
        static void PeerJoinsByInvite(OnlineSession online)
        {
            // The same "+connect_lobby" argument, with this lobby's decimal id, that Invite
            // Friends prints.
            online.StartPeer("keyboard", "+connect_lobby", ((ulong)NetworkManager.LobbyId).ToString());
            online.WaitForPeer("top=SplashScreens/Active");
            online.Peer.Send("press Enter");
            online.WaitForPeer("net=InLobby");
            // Waits on both sides: first the peer's report, then this game's player count.
            online.Game.StepUntil(() => NetworkManager.Players.Count == 2);
        }

        [Fact]
        public void PlayMenuOffersOnlinePlayOnlyWhenUnlocked()
        {
            using (GameHarness game = new GameHarness())
            {
                // As started, the purchase check keeps online play out of the Play menu.
                Assert.False(NetworkManager.IsAvailable);
                game.ToMainMenu();
                game.Press(Keys.Enter);
                // While locked, Enter on Play goes straight to the game select menu.
                game.StepUntil(() => game.Top is GameSelectMenuScreen && game.Top.ScreenState == ScreenState.Active);
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is MainMenuScreen && game.Top.ScreenState == ScreenState.Active);

                OnlineSession.Unlock();
                // Once unlocked, the same Enter opens the Play mode menu with its online entries.
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
                PlayModeMenuScreen menu = (PlayModeMenuScreen)game.Top;
                List<string> entries = new List<string>();
                for (int i = 0; i < 4; i++)
                {
                    entries.Add(menu.SelectedEntry.Text);
                    game.Press(Keys.Down);
                }
                Assert.Equal(new[] { "Local Play", "Host Online Game", "Join Online Game", "Back" }, entries);

                // One Up and Enter are expected to pick Back and leave for the main menu.
                game.Press(Keys.Up);
                game.Press(Keys.Enter);
                game.StepUntil(() => game.Top is MainMenuScreen);
            }
        }

        [Fact]
        public void HostCopiesTheCodeAndAnInvitedGameJoinsAtOnce()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                LobbyScreen lobby = Host(game);
                Assert.True(NetworkManager.IsHost);
                // The code is the lobby id in decimal; hosting puts it on the clipboard and shows
                // the toast.
                string code = ((ulong)NetworkManager.LobbyId).ToString();
                Assert.Equal(code, SDL.SDL_GetClipboardText());
                Assert.Equal("Lobby code copied to clipboard!", Field<string>(lobby, "ToastMessage"));

                // Invite Friends (Y) hands out the argument a friend's game starts with.
                TextWriter console = Console.Out;
                StringWriter printed = new StringWriter();
                Console.SetOut(printed);
                try
                {
                    game.Press(Keys.Y);
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Equal("+connect_lobby " + code, printed.ToString().Trim());

                PeerJoinsByInvite(online);
                Assert.Equal(2, NetworkManager.Players.Count);
                // The first player is the host, and it is the local one.
                Assert.True(NetworkManager.Players[0].IsLocal && NetworkManager.Players[0].IsHost);
                // The peer lists players separated by ";", with underscores for spaces and "!"
                // after the host's name, which here is this game's player.
                Assert.Equal(NetworkManager.LocalPlayer.Name.Replace(' ', '_') + "!;" + Remote().Name.Replace(' ', '_'), online.Peer["players"]);
                Assert.Equal(code, online.Peer["lobby"]);
            }
        }

        [Fact]
        public void JoinByPastedAndTypedCode()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                // The peer hosts, and its game copies the code onto the clipboard of the shared
                // display.
                string code = PeerHosts(online).ToString();

                // The host's game copied its code; Ctrl+V pastes it, a typed digit replaces the last.
                LobbyScreen lobby = OpenLobby(game, 2);
                PasteWithCtrlV(game);
                Assert.Equal(code, Field<string>(lobby, "JoinCodeText"));
                // Back deletes the last digit. The x is expected to be ignored, so only the digit
                // is typed back.
                game.Press(Keys.Back);
                Type(game, "x" + code.Substring(code.Length - 1));
                Assert.Equal(code, Field<string>(lobby, "JoinCodeText"));

                game.Press(Keys.Enter);
                // With two players counted, this game is a member of the peer's lobby, not its
                // host.
                game.StepUntil(() => NetworkManager.IsOnline && NetworkManager.Players.Count == 2);
                Assert.False(NetworkManager.IsHost);
                Assert.Equal(code, ((ulong)NetworkManager.LobbyId).ToString());
                online.WaitForPeer("players=" + Remote().Name.Replace(' ', '_') + "!;" + NetworkManager.LocalPlayer.Name.Replace(' ', '_'));
                Assert.Equal("Active", LobbyState(lobby));
            }
        }

        [Fact]
        public void WrongOrDeadCodeShowsTheErrorAndEscapeLeavesTheBox()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                // A lobby that is gone: hosted, its code copied, left.
                Host(game);
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
                Assert.Equal(NetworkManager.SessionState.Offline, NetworkManager.State);

                LobbyScreen lobby = OpenLobby(game, 2);
                // A code that no lobby has fails, and Steam's enter response is shown by name.
                Type(game, "12345");
                game.Press(Keys.Enter);
                game.StepUntil(() => LobbyState(lobby) == "Failed");
                Assert.Equal("Could not join lobby (k_EChatRoomEnterResponseDoesntExist)", Field<string>(lobby, "ErrorText"));
                game.Press(Keys.Escape);

                lobby = OpenLobby(game, 2);
                // The pasted code of the lobby left earlier fails the same way and leaves this
                // game offline.
                PasteWithCtrlV(game);
                game.Press(Keys.Enter);
                game.StepUntil(() => LobbyState(lobby) == "Failed");
                Assert.Equal("Could not join lobby (k_EChatRoomEnterResponseDoesntExist)", Field<string>(lobby, "ErrorText"));
                Assert.Equal(NetworkManager.SessionState.Offline, NetworkManager.State);
                game.Press(Keys.Escape);

                // Escape leaves while the box takes the typing, too.
                lobby = OpenLobby(game, 2);
                // The join box takes text as soon as it opens; Escape must still leave, and it
                // must end text entry.
                Assert.True(InputAccess.TextEntryActive);
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
                Assert.False(InputAccess.TextEntryActive);
            }
        }

        [Fact]
        public void NinjasWalkAndAttacksAndStunsAreSeenByAll()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                LobbyScreen lobby = Host(game);
                PeerJoinsByInvite(online);
                string local = NetworkManager.LocalPlayer.Name;
                string remote = Remote().Name;
                Character mine = Ninja(lobby, NetworkManager.LocalId);
                Character theirs = Ninja(lobby, Remote().SteamId);

                // The peer walks right: seen here, and where it stops.
                game.StepUntil(() => Vector2.Distance(theirs.Position, online.Peer.AvatarPosition(remote)) < 2);
                float start = theirs.Position.X;
                online.Peer.Send("hold D");
                // Holds D in the peer until its ninja is seen here more than 30 units right of
                // where it started.
                game.StepUntil(() => theirs.Position.X > start + 30);
                online.Peer.Send("release D");
                // Waits until the peer shows its ninja stopped and both games agree on where it
                // stands.
                game.StepUntil(() => online.Peer.AvatarState(remote) == "Stopped" &&
                    Vector2.Distance(theirs.Position, online.Peer.AvatarPosition(remote)) < 2);

                // This ninja walks up to the peer's, facing it: seen there.
                Vector2 victim = theirs.Position;
                bool fromAbove = mine.Position.Y < victim.Y;
                // Stands 40 units above or below the peer's ninja on the same X, on the side this
                // ninja came from.
                WalkTo(game, mine, new Vector2(victim.X, victim.Y + (fromAbove ? -40 : 40)));
                // Two frames of the key toward the peer's ninja turn this one to face it.
                game.Input.Held.Add(fromAbove ? Keys.S : Keys.W);
                game.Step(2);
                game.Input.Held.Clear();
                game.Step();
                // Waits until the peer sees this ninja where it stands here.
                game.StepUntil(() => Vector2.Distance(mine.Position, online.Peer.AvatarPosition(local)) < 2);

                // Its attack is seen there, and the host's hit stuns the peer's ninja in both games.
                game.Press(Keys.Space);
                // This game hosts, so the stun is checked here first and then in the peer's
                // report.
                game.StepUntil(() => theirs.CurrentCharacterState == Character.CharacterState.IsStunning ||
                    theirs.CurrentCharacterState == Character.CharacterState.Stunned);
                game.StepUntil(() => online.Peer.AvatarState(remote).Contains("Stun"));
                // Some line printed by the peer shows this ninja in the Attacking state at integer
                // coordinates.
                Assert.True(online.Peer.Printed(new Regex(Regex.Escape(local.Replace(' ', '_')) + "@[-0-9]+,[-0-9]+,Attacking")));
            }
        }

        [Fact]
        public void ReadyCircleCountdownTakesEveryoneToGameSelect()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                LobbyScreen lobby = Host(game);
                PeerJoinsByInvite(online);
                string remote = Remote().Name;

                // The peer walks into the circle: ready, but one ready player starts nothing.
                online.Peer.Send("hold D");
                // The peer's ninja, in the peer's own report, reaches X = 330, inside the ready
                // circle.
                game.StepUntil(() => online.Peer.AvatarPosition(remote).X >= 330, 1200);
                online.Peer.Send("release D");
                game.StepUntil(() => Remote().IsReady);
                Assert.False(NetworkManager.LocalPlayer.IsReady);
                // Thirty frames pass with one player ready, and the countdown field stays at -1.
                game.Step(30);
                Assert.Equal(-1f, Field<float>(lobby, "ReadyCountdownMilliseconds"));

                // This ninja walks in: everyone's ready, the countdown runs, and the host's go
                // takes both games to the online game select.
                game.Input.Held.Add(Keys.D);
                game.StepUntil(() => NetworkManager.LocalPlayer.IsReady, 1200);
                game.Input.Held.Clear();
                game.Step();
                // With both players ready, the countdown is running and above zero.
                Assert.True(Field<float>(lobby, "ReadyCountdownMilliseconds") > 0);
                game.StepUntil(() => game.Top is OnlineGameSelectScreen);
                online.WaitForPeer("top=OnlineGameSelectScreen");
                Assert.True(NetworkManager.IsOnline);
                Assert.Equal(2, NetworkManager.Players.Count);
            }
        }

        [Fact]
        public void LeavingReturnsToThePlayMenuAndTheHostLeavingEndsTheSession()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                ulong code = PeerHosts(online);

                // An invite's lobby is joined from the Play menu.
                ToPlayMenu(game);
                // A pending invite set while the Play menu is showing is joined without further
                // keys.
                NetworkManager.PendingInviteLobby = new CSteamID(code);
                game.StepUntil(() => NetworkManager.IsOnline && NetworkManager.Players.Count == 2);
                online.WaitForPeer("players=" + Remote().Name.Replace(' ', '_') + "!;" + NetworkManager.LocalPlayer.Name.Replace(' ', '_'));

                string host = Remote().Name.Replace(' ', '_');
                game.Press(Keys.Escape);
                game.StepUntil(() => game.Top is PlayModeMenuScreen && game.Top.ScreenState == ScreenState.Active);
                // Leaving by one's own choice shows no status text.
                Assert.Null(Field<string>(game.Top, "StatusText"));
                Assert.Equal(NetworkManager.SessionState.Offline, NetworkManager.State);
                // The peer's player list now holds only its host; the field ends right after the
                // "!".
                online.WaitForPeer("players=" + host + "! ");

                // This game joins again and reaches the lobby screen; this time the host leaves.
                NetworkManager.PendingInviteLobby = new CSteamID(code);
                game.StepUntil(() => NetworkManager.IsOnline && NetworkManager.Players.Count == 2);
                game.StepUntil(() => game.Top is LobbyScreen && game.Top.ScreenState == ScreenState.Active);
                online.Peer.Send("press Escape");
                game.StepUntil(() => game.Top is PlayModeMenuScreen);
                // The host leaving brings this game back to the Play menu with that status,
                // offline and with no players.
                Assert.Equal("The host left the game.", Field<string>(game.Top, "StatusText"));
                Assert.Equal(NetworkManager.SessionState.Offline, NetworkManager.State);
                Assert.Empty(NetworkManager.Players);
            }
        }

        [Fact]
        public void AJoinerWithAnotherVersionIsTurnedAway()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                Host(game);
                // Sets a different version under "hips_version" in the lobby data than the joining
                // game has.
                SteamMatchmaking.SetLobbyData(NetworkManager.LobbyId, "hips_version", "0.0.0.1");
                online.StartPeer("keyboard", "+connect_lobby", ((ulong)NetworkManager.LobbyId).ToString());
                online.WaitForPeer("top=SplashScreens/Active");
                online.Peer.Send("press Enter");
                // The peer prints the failure as an event line naming the host's version and ends
                // offline, while this game stays host with one player.
                game.StepUntil(() => online.Peer.Printed("event LobbyJoinFailed"));
                Assert.True(online.Peer.Printed("event LobbyJoinFailed Game version mismatch (host has 0.0.0.1)"));
                online.WaitForPeer("net=Offline");
                game.StepUntil(() => NetworkManager.Players.Count == 1);
                Assert.True(NetworkManager.IsHost);
            }
        }

        [Fact]
        public void MessagesCarryTheirTypeAndWholePayload()
        {
            using (OnlineSession online = new OnlineSession())
            {
                GameHarness game = online.Game;
                Host(game);
                PeerJoinsByInvite(online);

                // The type byte is taken off: a lobby movement update arrives as its 27-byte body.
                List<KeyValuePair<NetMessageType, int>> received = new List<KeyValuePair<NetMessageType, int>>();
                // Records the type and payload length of each message from the peer; the finally
                // block removes the handler even if the wait fails.
                Action<NetMessageType, CSteamID, byte[]> record = (type, sender, payload) =>
                {
                    if (sender == Remote().SteamId)
                        received.Add(new KeyValuePair<NetMessageType, int>(type, payload.Length));
                };
                NetworkManager.MessageReceived += record;
                try
                {
                    game.StepUntil(() => received.Count > 0);
                }
                finally
                {
                    NetworkManager.MessageReceived -= record;
                }
                // The first message from the peer is a LobbyCharacterState whose payload is 27
                // bytes, the movement body without its type byte.
                Assert.Equal(new KeyValuePair<NetMessageType, int>(NetMessageType.LobbyCharacterState, 27), received[0]);

                // A type alone, then a payload longer than the send buffer, reach the peer's screens.
                NetworkManager.SendToAll(NetMessageType.GoToGameSelect, null, true);
                online.WaitForPeer("top=OnlineGameSelectScreen/Active");
                // A 3000-byte payload with only its first and last bytes set; the peer is expected
                // to end up on the Assassin entry.
                byte[] highlight = new byte[3000];
                highlight[0] = 4;
                highlight[2999] = 6;
                NetworkManager.SendToAll(NetMessageType.GameSelectHighlight, highlight, true);
                online.WaitForPeer("entry=Assassin");
            }
        }
    }
}
