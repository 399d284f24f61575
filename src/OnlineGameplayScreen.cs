/*
 * Runs an online round shared between a host and its clients, on top of the local gameplay screen.
 * The constructor and RebuildPlayerSlots tie each lobby member's Steam id to a Player and a slot,
 * keeping PlayerList and SlotIds aligned by index. OnMessageReceived accepts round-control
 * messages only from the host and passes in-game events to the shared NetGameSession. Update
 * drives a handshake: clients repeat RoundReady until a RoundStart arrives, every machine repeats
 * InstructionsGo after pressing GO, and the host leaves Instructions only when both sets are
 * complete. Only the host decides hits and the end of a round; clients apply the results it
 * broadcasts.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace PlainSight
{
    // Abstract base for online GamePlayScreen subclasses. Owns the round lifecycle:
    //
    //   nobody has pressed GO -> pressed GO, the Instructions page still showing ->
    //   host sends RoundStart and builds the world -> Intro -> Playing ->
    //   Complete -> again, or back to game selection.
    //
    // The host owns the truth; clients construct the same world from the round
    // data the host sends. Subclasses implement the mode-specific world building,
    // round-end evaluation, and message handling.
    abstract class OnlineGameplayScreen : GamePlayScreen
    {
        /// <summary>
        /// Pairs lobby members with the base screen's players by position and stops at the shorter
        /// list. With 3 lobby members and 4 roster players, only the first 3 players get names,
        /// lookup entries and slot ids.
        /// </summary>
        public OnlineGameplayScreen(List<Player> rosterPlayers)
            : base(rosterPlayers)
        {
            // The language check swaps in localized text for the default English prompt fields
            // declared below; the format placeholders {0} and {1} stay, so string.Format in Draw
            // still works.
            if (Globals.Language == "schinese")
            {
                WaitingForHostText = "等待房主...";
                WaitingForPlayersText = "等待其他玩家...";
                ReadyCountText = "{0}/{1} 已准备";
                BackText = "返回";
                AgainText = "再来一局！";
                SwapTeamsText = "交换阵营";
                AllPlayersLeftText = "其他玩家都已离开。";
            }

            for (int i = 0; i < NetworkManager.Players.Count && i < PlayerList.Count; i++)
            {
                NetworkPlayer np = NetworkManager.Players[i];
                Player player = PlayerList[i];
                player.PlayerName = np.Name;
                // The Steam id is cast to ulong for every lookup and set in this class, so
                // dictionary and set keys always use the same form.
                PlayersBySteamId[(ulong)np.SteamId] = player;
                SlotIds.Add(np.SteamId);
            }
        }

        // world construction belongs to the mode: the host runs it for the round,
        // a client runs it too, once the host's round data has arrived
        protected abstract void BuildWorld();

        // host only: whether the round has ended
        protected abstract bool HostEvaluateRoundOver();

        /// <summary>
        /// The shared round state. Movement, attacks, stuns, kills, spawn positions and round-over
        /// data all go through it.
        /// </summary>
        protected NetGameSession Session = new NetGameSession();

        /// <summary>
        /// Outlives slot rebuilds, so a member keeps the same Player object, and its win count,
        /// when their slot index changes.
        /// </summary>
        private Dictionary<ulong, Player> PlayersBySteamId = new Dictionary<ulong, Player>();
        /// <summary>
        /// Parallel to PlayerList: SlotIds[i] is the Steam id of PlayerList[i]. Both lists are
        /// always cleared and refilled together.
        /// </summary>
        private List<CSteamID> SlotIds = new List<CSteamID>();
        /// <summary>
        /// Filled on the host only, from RoundReady messages. Clients add to it repeatedly, so
        /// duplicates are absorbed by the set.
        /// </summary>
        private HashSet<ulong> ReadyPeers = new HashSet<ulong>();
        /// <summary>
        /// Set once by PressGo. It hides the instructions prompt and starts the once-a-second
        /// InstructionsGo resend.
        /// </summary>
        private bool LocalGoPressed = false;
        /// <summary>
        /// Includes the local id, added in PressGo, as well as remote senders of InstructionsGo, on
        /// host and clients alike.
        /// </summary>
        private HashSet<ulong> GoReadyPlayers = new HashSet<ulong>();
        /// <summary>
        /// Accumulates frame time and sends InstructionsGo again each time it passes 1000 ms.
        /// </summary>
        private float GoResendMilliseconds = 0;
        /// <summary>
        /// A client sets this once it has applied the host's RoundStart; until then Update keeps
        /// resending RoundReady.
        /// </summary>
        private bool ReceivedRoundStart = false;
        /// <summary>
        /// Client-side counterpart of GoResendMilliseconds, used for the RoundReady resend.
        /// </summary>
        private float RoundReadyResendMilliseconds = 0;

        /// <summary>
        /// True from world construction until IsGameOver reports the end. OnPlayerListChanged kills
        /// departed players only while it is set.
        /// </summary>
        protected bool RoundActive = false;
        /// <summary>
        /// Winner slot parsed from the host's RoundOver message on a client; -1 when there is no
        /// winner.
        /// </summary>
        protected int RemoteWinnerSlot = -1;
        /// <summary>
        /// Set when the host's RoundOver arrives, then consumed by the next IsGameOver call, which
        /// reports the round as over exactly once.
        /// </summary>
        private bool RemoteRoundOver = false;
        /// <summary>
        /// Last round data received from the host, kept so subclasses can read their mode's fields
        /// after it is applied.
        /// </summary>
        protected RoundStartData CurrentRoundData = null;
        // modes without statues or smoke bombs set this, so the host clears
        // those options for the round and restores them afterwards
        protected bool ForceNoStatuesOrSmoke = false;

        protected string WaitingForHostText = "Waiting for host...";
        private string WaitingForPlayersText = "Waiting for players...";
        private string ReadyCountText = "{0}/{1} ready";
        private string BackText = "Back";
        private string AgainText = "Again!";
        private string SwapTeamsText = "Swap Teams";
        private string AllPlayersLeftText = "All the other players left.";

        /// <summary>
        /// Non-null while this screen's pause menu is open. It blocks a second menu and stops local
        /// movement in Update.
        /// </summary>
        private OnlinePauseMenuScreen ActivePauseMenu = null;

        /// <summary>
        /// Snapshot of the global options taken on load. ApplyRoundStart overwrites them with the
        /// host's values, and UnloadContent writes them back.
        /// </summary>
        private int SavedNpcCount, SavedSmokeBombs, SavedRoundLength;
        private bool SavedStatues;
        private float SavedVelocityFactor;
        private int SavedNinjaSpeed, SavedKnightSpeed, SavedKingSpeed, SavedQueenSpeed, SavedPrincessSpeed;
        private int SavedDeathRaceShotCount, SavedSniperShotCooldown, SavedSniperRadius, SavedThiefAssassinShotCount;

        /// <summary>
        /// Combines the opposing arrow and WASD keys into one set of directions before they are
        /// turned into a move vector.
        /// </summary>
        private readonly MoveKeyFilter MoveFilter = new MoveKeyFilter();

        /// <summary>
        /// The snapshot must be taken before the host clears statues and smoke below; otherwise it
        /// would save the cleared values and restore those afterwards.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // a client gets the host's options with each round and must hand its own back afterwards
            SavedNpcCount = Globals.OptionNinjaPartyNPCCount;
            SavedSmokeBombs = Globals.OptionNinjaPartySmokeBombs;
            SavedStatues = Globals.OptionNinjaPartyStatues;
            SavedRoundLength = Globals.OptionRoundLength;
            SavedVelocityFactor = Globals.OptionVelocityFactor;
            SavedNinjaSpeed = Globals.OptionNinjaSpeed;
            SavedKnightSpeed = Globals.OptionKnightSpeed;
            SavedKingSpeed = Globals.OptionKingSpeed;
            SavedQueenSpeed = Globals.OptionQueenSpeed;
            SavedPrincessSpeed = Globals.OptionPrincessSpeed;
            SavedDeathRaceShotCount = Globals.OptionDeathRaceShotCount;
            SavedSniperShotCooldown = Globals.OptionSniperShotCooldown;
            SavedSniperRadius = Globals.OptionSniperRadius;
            SavedThiefAssassinShotCount = Globals.OptionThiefAssassinShotCount;

            if (ForceNoStatuesOrSmoke && NetworkManager.IsHost)
            {
                Globals.OptionNinjaPartyStatues = false;
                Globals.OptionNinjaPartySmokeBombs = 0;
            }

            // Each subscription is removed in UnloadContent, so a screen that has been unloaded
            // stops reacting to lobby traffic.
            NetworkManager.MessageReceived += OnMessageReceived;
            NetworkManager.SessionEnded += OnSessionEnded;
            NetworkManager.PlayerListChanged += OnPlayerListChanged;

            // the host becomes not joinable for the duration of the round
            if (NetworkManager.IsHost)
            {
                NetworkManager.SetJoinable(false);
            }
            else
            {
                // The first RoundReady is sent here. Update repeats it every second until the
                // RoundStart arrives, in case this one is not handled.
                NetworkManager.SendToHost(NetMessageType.RoundReady, null, true);
            }
        }

        /// <summary>
        /// Handlers are removed before the options are restored, so a late RoundStart cannot
        /// overwrite the options again.
        /// </summary>
        public override void UnloadContent()
        {
            NetworkManager.MessageReceived -= OnMessageReceived;
            NetworkManager.SessionEnded -= OnSessionEnded;
            NetworkManager.PlayerListChanged -= OnPlayerListChanged;

            // A client restores every option because ApplyOptions may have changed any of them.
            // The host changed only the two it forced, so it restores just those.
            if (!NetworkManager.IsHost)
            {
                Globals.OptionNinjaPartyNPCCount = SavedNpcCount;
                Globals.OptionNinjaPartySmokeBombs = SavedSmokeBombs;
                Globals.OptionNinjaPartyStatues = SavedStatues;
                Globals.OptionRoundLength = SavedRoundLength;
                Globals.OptionVelocityFactor = SavedVelocityFactor;
                Globals.OptionNinjaSpeed = SavedNinjaSpeed;
                Globals.OptionKnightSpeed = SavedKnightSpeed;
                Globals.OptionKingSpeed = SavedKingSpeed;
                Globals.OptionQueenSpeed = SavedQueenSpeed;
                Globals.OptionPrincessSpeed = SavedPrincessSpeed;
                Globals.OptionDeathRaceShotCount = SavedDeathRaceShotCount;
                Globals.OptionSniperShotCooldown = SavedSniperShotCooldown;
                Globals.OptionSniperRadius = SavedSniperRadius;
                Globals.OptionThiefAssassinShotCount = SavedThiefAssassinShotCount;
            }
            else if (ForceNoStatuesOrSmoke)
            {
                Globals.OptionNinjaPartyStatues = SavedStatues;
                Globals.OptionNinjaPartySmokeBombs = SavedSmokeBombs;
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Builds the host's current roster from the live lobby order, capped at MaxPlayers, and
        /// passes it to RebuildPlayerSlots.
        /// </summary>
        private List<CSteamID> CurrentRosterIds()
        {
            List<CSteamID> ids = new List<CSteamID>();
            for (int i = 0; i < NetworkManager.Players.Count && i < NetworkManager.MaxPlayers; i++)
            {
                ids.Add(NetworkManager.Players[i].SteamId);
            }
            return ids;
        }

        // replaces the player list with the given lobby members, reusing the
        // existing Player of anyone already known
        private void RebuildPlayerSlots(List<CSteamID> ids)
        {
            // Both lists are rebuilt from scratch so the slot index, the player index, the colour
            // and the SlotIds position always agree.
            PlayerList.Clear();
            SlotIds.Clear();

            for (int i = 0; i < ids.Count && i < NetworkManager.MaxPlayers; i++)
            {
                CSteamID id = ids[i];

                Player player;
                // Members who are new to this screen get a fresh Player. Members seen before keep
                // theirs, so totals such as NinjaPartyWins survive the rebuild.
                if (!PlayersBySteamId.TryGetValue((ulong)id, out player))
                {
                    player = new Player((PlayerIndex)i);
                    PlayersBySteamId[(ulong)id] = player;
                }

                // The index, slot and colour follow the new position. If the member in slot 2
                // moves to slot 1 after someone leaves, they take slot 1's colour.
                player.PlayerIndex = (PlayerIndex)i;
                player.Slot = i;
                player.PlayerColor = LobbyScreen.SlotColors[i];

                // A member no longer found in the lobby still gets a slot, named from their Steam
                // persona and placed on Team.PC.
                NetworkPlayer np = NetworkManager.FindPlayer(id);
                player.PlayerName = np != null ? np.Name : SteamFriends.GetFriendPersonaName(id);
                player.Team = np != null ? np.Team : Team.PC;

                PlayerList.Add(player);
                SlotIds.Add(id);
            }
        }

        /// <summary>
        /// Runs on both sides. The host reads slots from the live lobby; a client has already set
        /// its slots from the round data in ApplyRoundStart, so here it only builds.
        /// </summary>
        protected override void InitializeGame()
        {
            if (NetworkManager.IsHost)
            {
                RebuildPlayerSlots(CurrentRosterIds());
            }

            // The world must exist before Session.BuildRound, which is given EnemiesAndPlayers as
            // filled by the mode.
            BuildWorld();

            Session.BuildRound(PlayerList, SlotIds, EnemiesAndPlayers);

            // Clearing RemoteRoundOver here drops any round-over flag left from the previous
            // round, so a new round cannot end immediately.
            RoundActive = true;
            RemoteRoundOver = false;

            if (NetworkManager.IsHost)
            {
                // The message is built only after BuildRound, so it carries this round's session
                // state plus whatever the mode adds in FillRoundStartData.
                RoundStartData data = RoundStartData.FromCurrentGame(Session);
                FillRoundStartData(data);
                NetworkManager.SendToAll(NetMessageType.RoundStart, data.Serialize(), true);
            }

            // Subclass hook, called last on both host and client, after the world and session are
            // ready.
            OnRoundBuilt();
        }

        // subclasses add their mode's data to the round start message
        protected virtual void FillRoundStartData(RoundStartData round)
        {
        }

        // called once the round's world has been built
        protected virtual void OnRoundBuilt()
        {
        }

        /// <summary>
        /// Client path for a RoundStart. Order matters: the options must be applied before
        /// InitializeGame builds the world, and the spawn positions are applied afterwards so they
        /// replace whatever the local build placed.
        /// </summary>
        private void ApplyRoundStart(byte[] data)
        {
            RoundStartData round = RoundStartData.Parse(data);

            CurrentRoundData = round;
            round.ApplyOptions();
            // Uses the host's id list, so every machine gives each member the same slot.
            RebuildPlayerSlots(round.PlayerIds);

            // InitializeGame builds the world from the host's options
            InitializeGame();

            Session.ApplySpawnPositions(round);

            // Ends the RoundReady resend in Update and moves the client straight to Playing,
            // skipping the Intro the host goes through.
            ReceivedRoundStart = true;
            CurrentGamePlayState = GamePlayState.Playing;
        }

        /// <summary>
        /// Host check that every remote, non-fake lobby member has sent RoundReady. With no remote
        /// members it returns true.
        /// </summary>
        private bool AllPeersReady()
        {
            foreach (NetworkPlayer np in NetworkManager.Players)
            {
                // The host never sends RoundReady to itself, and fake players send nothing, so
                // both are skipped.
                if (np.IsLocal || np.IsFake)
                {
                    continue;
                }
                if (!ReadyPeers.Contains((ulong)np.SteamId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Marks the local player as having pressed GO, both locally and for everyone else. It runs
        /// at most once per screen, because HandleInput checks LocalGoPressed first.
        /// </summary>
        private void PressGo()
        {
            LocalGoPressed = true;
            GoReadyPlayers.Add((ulong)NetworkManager.LocalId);

            Effects.StunSound.Play();
            NetworkManager.SendToAll(NetMessageType.InstructionsGo, null, true);
        }

        /// <summary>
        /// Fake players count as having pressed GO. The local machine counts once PressGo has added
        /// its own id.
        /// </summary>
        private bool AllPlayersPressedGo()
        {
            foreach (NetworkPlayer np in NetworkManager.Players)
            {
                if (!np.IsFake && !GoReadyPlayers.Contains((ulong)np.SteamId))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same rule as AllPlayersPressedGo for the on-screen count. With 4 members, 1 of
        /// them fake, the local player pressed and one remote pressed, it returns 3, shown as "3/4
        /// ready".
        /// </summary>
        private int CountPlayersPressedGo()
        {
            int ready = 0;
            foreach (NetworkPlayer np in NetworkManager.Players)
            {
                if (np.IsFake || GoReadyPlayers.Contains((ulong)np.SteamId))
                {
                    ready++;
                }
            }
            return ready;
        }

        private void OnMessageReceived(NetMessageType type, CSteamID sender, byte[] data)
        {
            switch (type)
            {
                case NetMessageType.RoundReady:
                    // Only the host tracks readiness. A client receiving this message ignores it.
                    if (NetworkManager.IsHost)
                    {
                        ReadyPeers.Add((ulong)sender);
                    }
                    break;

                case NetMessageType.InstructionsGo:
                    // Accepted from any sender on every machine, so each screen can show the same
                    // ready count.
                    GoReadyPlayers.Add((ulong)sender);
                    break;

                case NetMessageType.RoundStart:
                    // Round data counts only when it comes from the host. The host ignores its own
                    // broadcast because it has already built the round.
                    if (sender == NetworkManager.HostId && !NetworkManager.IsHost)
                    {
                        ApplyRoundStart(data);
                    }
                    break;

                // In-game events go to the session, which is passed the sender's id.
                case NetMessageType.PlayerMove:
                    Session.OnPlayerMove(sender, data);
                    break;
                case NetMessageType.NpcMove:
                    Session.OnNpcMove(sender, data);
                    break;
                case NetMessageType.ExtraMove:
                    Session.OnExtraMove(sender, data);
                    break;
                case NetMessageType.GameAttack:
                    Session.OnAttackMessage(sender, data);
                    break;
                case NetMessageType.GameSmokeBomb:
                    Session.OnSmokeBombMessage(sender, data);
                    break;
                case NetMessageType.GameStun:
                    Session.OnStunMessage(sender, data);
                    break;
                case NetMessageType.GameKill:
                    Session.OnKillMessage(sender, data);
                    break;

                case NetMessageType.RoundOver:
                    if (sender == NetworkManager.HostId && !NetworkManager.IsHost)
                    {
                        // The results are applied before the flag is set, so by the time
                        // IsGameOver reports the end, wins are already counted.
                        RemoteWinnerSlot = Session.ParseRoundOver(data);
                        ApplyRoundOverResults();
                        RemoteRoundOver = true;
                    }
                    break;

                // Both navigation commands are obeyed only from the host, and the host ignores
                // them because it has already moved screens when sending.
                case NetMessageType.GoToGameSelect:
                    if (sender == NetworkManager.HostId && !NetworkManager.IsHost)
                    {
                        GoToGameSelect();
                    }
                    break;

                case NetMessageType.GoToTeamSelectSwapped:
                    if (sender == NetworkManager.HostId && !NetworkManager.IsHost)
                    {
                        SwapTeamsAndReselect();
                    }
                    break;
            }
        }

        // client-side round over, after the winner slot has been received
        protected virtual void ApplyRoundOverResults()
        {
            // Gives a win to every player whose character scored, so more than one player can be
            // credited in a single round.
            foreach (Player p in PlayerList)
            {
                if (p.PlayerCharacter != null && p.PlayerCharacter.Score > 0)
                {
                    p.NinjaPartyWins++;
                }
            }
        }

        /// <summary>
        /// Raised when the lobby session ends. It goes back to the play-mode menu with the given
        /// reason, without calling LeaveLobby.
        /// </summary>
        private void OnSessionEnded(string reason)
        {
            LoadingScreen.Load(ScreenManager, false, null,
                new MainMenuBackgroundScreen(),
                new PlayModeMenuScreen(reason));
        }

        /// <summary>
        /// Host-only reaction to lobby changes: it ends the session when nobody else is left, and
        /// during a round it kills the characters of members who left.
        /// </summary>
        private void OnPlayerListChanged()
        {
            if (!NetworkManager.IsHost)
            {
                return;
            }

            // A count of 1 or less means the host is alone, so it leaves with the "all left"
            // message instead of continuing.
            if (NetworkManager.Players.Count <= 1)
            {
                LeaveSession(AllPlayersLeftText);
                return;
            }

            if (!RoundActive)
            {
                return;
            }

            // A slot whose Steam id is no longer in the lobby loses its living character through a
            // broadcast kill with no attacker, so every client sees it die.
            for (int slot = 0; slot < SlotIds.Count && slot < PlayerList.Count; slot++)
            {
                if (NetworkManager.FindPlayer(SlotIds[slot]) == null)
                {
                    Character c = PlayerList[slot].PlayerCharacter;
                    if (c != null && c.Alive && c.HitPoints > 0)
                    {
                        Session.BroadcastKill(c, null);
                    }
                }
            }
        }

        /// <summary>
        /// Input is handled per state. Pausing is checked first so it works during play, and each
        /// branch returns so only one state's input is used per frame.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            if (CurrentGamePlayState == GamePlayState.Playing)
            {
                if (input.IsNewButtonPress(Buttons.Start, null, out playerIndex)
                    || input.IsNewKeyPress(Keys.Escape, null, out playerIndex)
                    || input.IsNewButtonPress(Buttons.Back, null, out playerIndex))
                {
                    OpenPauseMenu();
                    return;
                }
            }

            if (CurrentGamePlayState == GamePlayState.Instructions)
            {
                // Only the first select counts. After that the screen waits for the others, and
                // Update resends GO.
                if (!LocalGoPressed && input.IsMenuSelect(null, out playerIndex))
                {
                    PressGo();
                }
                return;
            }

            if (CurrentGamePlayState == GamePlayState.Playing)
            {
                HandleGameplayInput(input);
                return;
            }

            if (CurrentGamePlayState == GamePlayState.Complete)
            {
                // Only the host can start another round, swap teams or return everyone to game
                // selection. A client can only leave the session.
                if (NetworkManager.IsHost)
                {
                    // Select on the host moves the state back to Intro to begin a new round.
                    if (input.IsMenuSelect(null, out playerIndex))
                    {
                        CurrentGamePlayState = GamePlayState.Intro;
                    }

                    // The X button or the Y key starts a team swap for everyone. It is only
                    // allowed when the swap prompt is shown, which is host-only.
                    if (ShowSwapTeamsPrompt
                        && (input.IsNewButtonPress(Buttons.X, null, out playerIndex)
                            || input.IsNewKeyPress(Keys.Y, null, out playerIndex)))
                    {
                        Effects.AttackSound.Play();
                        SwapTeamsToTeamSelect();
                    }
                    else if (input.IsNewButtonPress(Buttons.B, null, out playerIndex)
                        || input.IsNewButtonPress(Buttons.Back, null, out playerIndex)
                        || input.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                    {
                        // This sends GoToGameSelect to all clients before loading the selection
                        // screen locally.
                        Effects.AttackSound.Play();
                        QuitToGameSelect();
                    }
                }
                else if (input.IsNewButtonPress(Buttons.B, null, out playerIndex)
                    || input.IsNewButtonPress(Buttons.Back, null, out playerIndex)
                    || input.IsNewKeyPress(Keys.Escape, null, out playerIndex))
                {
                    // A client leaving here leaves the lobby altogether, with no message shown on
                    // the menu.
                    Effects.AttackSound.Play();
                    LeaveSession(null);
                }
            }
        }

        /// <summary>
        /// Only a living local character that is Moving or Stopped takes input. Each frame, attack
        /// beats smoke bomb, which beats movement.
        /// </summary>
        protected virtual void HandleGameplayInput(InputState input)
        {
            PlayerIndex playerIndex;

            // The local player is looked up through the session, which may not have one before a
            // round is built.
            Player localPlayer = Session.LocalPlayer;
            if (localPlayer == null || localPlayer.PlayerCharacter == null)
            {
                return;
            }

            Character c = localPlayer.PlayerCharacter;
            if (!c.Alive)
            {
                return;
            }

            if (c.CurrentCharacterState != Character.CharacterState.Moving
                && c.CurrentCharacterState != Character.CharacterState.Stopped)
            {
                return;
            }

            // The attack state changes locally at once and is sent to others; whether it hits is
            // decided in DoAttack.
            if (input.IsNewButtonPress(Buttons.A, null, out playerIndex)
                || input.IsNewMouseLeftClick())
            {
                c.CurrentCharacterState = Character.CharacterState.Attacking;
                Session.SendAttack(c);
                return;
            }

            if (input.IsNewButtonPress(Buttons.Y, null, out playerIndex)
                || input.IsNewMouseRightClick())
            {
                Ninja ninja = c as Ninja;
                // The smoke-bomb press is consumed even when no bomb can be thrown, so that frame
                // does not move the character.
                if (ninja != null && ninja.CanThrowSmoke)
                {
                    ninja.SmokeBombs--;
                    c.CurrentCharacterState = Character.CharacterState.ThrowingSmokeBomb;
                    Session.SendSmokeBomb(c);
                }
                return;
            }

            ApplyLocalMovementInput(input, c);
        }

        /// <summary>
        /// Builds one direction from the first gamepad stick past the dead zone, plus keyboard
        /// arrows or WASD, and applies it to the character's Direction and facing.
        /// </summary>
        protected void ApplyLocalMovementInput(InputState input, Character c)
        {
            Vector2 inputVector = Vector2.Zero;

            for (PlayerIndex p = PlayerIndex.One; (int)p <= 7; p++)
            {
                Vector2 stickInput = input.GetLeftThumbstick(p);
                // 0.3 is a squared length, so a stick must be pushed past about 0.55 of full
                // travel before it counts. Only the first such pad is used.
                if (stickInput.LengthSquared() > 0.3f)
                {
                    // The stick's positive Y points up while world Y grows downward, so Y is
                    // flipped to match the keyboard vectors below.
                    stickInput.Y *= -1;
                    inputVector = stickInput;
                    break;
                }
            }

            KeyboardState k = input.CurrentKeyboardStates[0];
            // Each direction counts if either of its two keys is down.
            MoveKeys pressed = MoveFilter.Filter(
                k.IsKeyDown(Keys.W) || k.IsKeyDown(Keys.Up),
                k.IsKeyDown(Keys.S) || k.IsKeyDown(Keys.Down),
                k.IsKeyDown(Keys.A) || k.IsKeyDown(Keys.Left),
                k.IsKeyDown(Keys.D) || k.IsKeyDown(Keys.Right));

            if (pressed.Left)
            {
                inputVector += new Vector2(-1, 0);
            }
            if (pressed.Right)
            {
                inputVector += new Vector2(1, 0);
            }
            if (pressed.Up)
            {
                inputVector += new Vector2(0, -1);
            }
            if (pressed.Down)
            {
                inputVector += new Vector2(0, +1);
            }

            // Stick and keys add together before normalising. W plus D gives (1, -1), which
            // becomes about (0.707, -0.707).
            if (inputVector != Vector2.Zero)
            {
                inputVector.Normalize();
                c.VelocityFactor = 1.0f;
                c.Direction = inputVector;
                c.CurrentCharacterState = Character.CharacterState.Moving;
                // In [0, 2π), as the AI's facing and the angles DoAttack compares it with.
                c.FacingAngle = Utility.GetAngleBetweenPositions(Vector2.Zero, inputVector);
            }
            else if (c.CurrentCharacterState == Character.CharacterState.Moving)
            {
                // Only a Moving character is set to Stopped, so any other state, such as
                // attacking, is not overwritten when input is released.
                c.CurrentCharacterState = Character.CharacterState.Stopped;
            }
        }

        /// <summary>
        /// Returns an aim vector from the reticle toward the mouse in world space, with Y flipped
        /// to match the stick convention. Its length grows with distance and caps at 1.
        /// </summary>
        protected Vector2 GetMouseAim(InputState input, Character reticle)
        {
            Vector2 target = camera.ConvertScreenToWorld(input.MousePosition) - reticle.Position;
            float distance = target.Length();

            // Within 1 world unit the direction is unreliable, so no aim is returned.
            if (distance < 1f)
            {
                return Vector2.Zero;
            }

            target = target * (1f / distance);
            target.Y *= -1;

            // Full strength is reached at 60 units. At 30 units the result has length 0.5; at 90
            // units it stays at 1.
            return target * Math.Min(1, distance / 60f);
        }

        /// <summary>
        /// During play the focus flags are forced off, so the base keeps simulating under the pause
        /// menu or when the window is inactive. The online round never pauses; only local movement
        /// stops.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (CurrentGamePlayState == GamePlayState.Playing
                || CurrentGamePlayState == GamePlayState.CompleteTimerRunning)
            {
                otherScreenHasFocus = false;
                coveredByOtherScreen = false;

                if (ActivePauseMenu != null || !Globals.GameIsActive)
                {
                    StopLocalCharacter();
                }
            }

            // The host leaves Instructions only when everyone has pressed GO, every remote peer
            // has sent RoundReady, and at least two members are in the lobby. Draw shows a waiting
            // message while any of these is missing.
            if (IsActive
                && CurrentGamePlayState == GamePlayState.Instructions
                && NetworkManager.IsHost
                && AllPlayersPressedGo()
                && AllPeersReady()
                && NetworkManager.Players.Count >= 2)
            {
                CurrentGamePlayState = GamePlayState.Intro;
            }

            // InstructionsGo is repeated every second because a peer whose screen subscribes to
            // messages later misses the earlier sends.
            if (CurrentGamePlayState == GamePlayState.Instructions && LocalGoPressed)
            {
                GoResendMilliseconds += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (GoResendMilliseconds > 1000f)
                {
                    GoResendMilliseconds = 0;
                    NetworkManager.SendToAll(NetMessageType.InstructionsGo, null, true);
                }
            }

            // The base update runs before the movement send, so SendMovement sees this frame's
            // updated positions.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!IsActive)
            {
                return;
            }

            if (CurrentGamePlayState == GamePlayState.Playing && RoundActive)
            {
                Session.SendMovement(gameTime);
            }

            // The client keeps announcing that it is ready until the host's RoundStart arrives.
            // This runs only while the screen is active.
            if (!NetworkManager.IsHost && !ReceivedRoundStart)
            {
                RoundReadyResendMilliseconds += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (RoundReadyResendMilliseconds > 1000f)
                {
                    RoundReadyResendMilliseconds = 0;
                    NetworkManager.SendToHost(NetMessageType.RoundReady, null, true);
                }
            }
        }

        protected override void PreCharacterUpdate(Character c)
        {
            Session.PreCharacterUpdate(c);
        }

        protected override void PostCharacterUpdate(Character c)
        {
            Session.PostCharacterUpdate(c);
        }

        /// <summary>
        /// Only the host resolves hits. A client just uses up this animation cycle's attack and
        /// plays the sound; the outcome reaches it through stun and kill messages.
        /// </summary>
        protected override void DoAttack(Player p, List<Character> enemiesAndPlayers)
        {
            if (NetworkManager.IsHost)
            {
                base.DoAttack(p, enemiesAndPlayers);
            }
            else
            {
                p.PlayerCharacter.CanAttackThisAnimationCycle = false;
                Effects.AttackSound.Play();
            }
        }

        /// <summary>
        /// Reached on the host, where hits are resolved. An NPC is stunned for 2000 to 4999 ms,
        /// since Random.Next excludes the upper bound; a player character is killed. Both are
        /// broadcast.
        /// </summary>
        protected override void OnHit(Character attacker, Character victim)
        {
            if (victim.IsNPC)
            {
                Session.BroadcastStun(victim, Utility.Random.Next(2000, 5000));
            }
            else
            {
                Session.BroadcastKill(victim, attacker);
            }
        }

        /// <summary>
        /// Buzzes every pad index at 0.2 strength; a 400 ms timer then turns all of them off.
        /// </summary>
        protected void VibrateLocalPads()
        {
            for (PlayerIndex p = PlayerIndex.One; (int)p <= 7; p++)
            {
                GamePad.SetVibration(p, 0.2f, 0.2f);
            }

            Timer vibrateTimer = new Timer { MillisecondsUntilExpire = 400f };
            vibrateTimer.OnTimerExpired += StopAllVibration;
            vibrateTimer.Start();
        }

        private void StopAllVibration(Timer t)
        {
            for (PlayerIndex p = PlayerIndex.One; (int)p <= 7; p++)
            {
                GamePad.SetVibration(p, 0, 0);
            }
        }

        /// <summary>
        /// On a client the round ends only on the host's word. The first call after RoundOver
        /// consumes the flag and returns true once, and later calls return false because
        /// RoundActive is cleared.
        /// </summary>
        protected override bool IsGameOver()
        {
            if (!RoundActive)
            {
                return false;
            }

            if (!NetworkManager.IsHost)
            {
                if (!RemoteRoundOver)
                {
                    return false;
                }
                RemoteRoundOver = false;
                RoundActive = false;
                return true;
            }

            // The host checks the mode's rule. Clearing RoundActive means the RoundOver message,
            // with the winner slot, is sent only once per round.
            bool over = HostEvaluateRoundOver();

            if (over)
            {
                RoundActive = false;
                NetworkManager.SendToAll(NetMessageType.RoundOver,
                    Session.BuildRoundOver(FindWinnerSlot()), true);
            }
            return over;
        }

        // slot of whoever wins - first player with a score by default, subclasses override
        protected virtual int FindWinnerSlot()
        {
            // Scans in slot order, so the lowest slot with a positive score wins. It returns -1
            // when nobody has scored.
            for (int i = 0; i < PlayerList.Count; i++)
            {
                if (PlayerList[i].PlayerCharacter != null && PlayerList[i].PlayerCharacter.Score > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private void GoToGameSelect()
        {
            Effects.PlayMenuMusic();
            LoadingScreen.Load(ScreenManager, false, null,
                new MainMenuBackgroundScreen(),
                new OnlineGameSelectScreen());
        }

        /// <summary>
        /// Host command: sends GoToGameSelect to every client, then does the same locally.
        /// </summary>
        internal void QuitToGameSelect()
        {
            NetworkManager.SendToAll(NetMessageType.GoToGameSelect, null, true);
            GoToGameSelect();
        }

        /// <summary>
        /// Host command: each machine, the host included, flips its own local player's team before
        /// reopening team selection.
        /// </summary>
        internal void SwapTeamsToTeamSelect()
        {
            NetworkManager.SendToAll(NetMessageType.GoToTeamSelectSwapped, null, true);
            SwapTeamsAndReselect();
        }

        /// <summary>
        /// Each machine changes only its own team through SetTeam. The screen stack reopens with
        /// game selection beneath the team-select screen.
        /// </summary>
        private void SwapTeamsAndReselect()
        {
            NetworkPlayer lp = NetworkManager.LocalPlayer;
            if (lp != null)
            {
                NetworkManager.SetTeam(OnlineTeamSelectScreen.OppositeTeam(CurrentGameMode, lp.Team));
            }

            Effects.PlayMenuMusic();
            LoadingScreen.Load(ScreenManager, false, null,
                new MainMenuBackgroundScreen(),
                new OnlineGameSelectScreen(),
                new OnlineTeamSelectScreen(CurrentGameMode, true));
        }

        /// <summary>
        /// Leaves the Steam lobby, then shows the play-mode menu with the message; null shows none.
        /// </summary>
        internal void LeaveSession(string message)
        {
            Effects.PlayMenuMusic();
            NetworkManager.LeaveLobby();
            LoadingScreen.Load(ScreenManager, false, null,
                new MainMenuBackgroundScreen(),
                new PlayModeMenuScreen(message));
        }

        /// <summary>
        /// Opens at most one pause menu. The local character is stopped first so it does not keep
        /// moving while the menu is open.
        /// </summary>
        private void OpenPauseMenu()
        {
            if (ActivePauseMenu != null)
            {
                return;
            }

            StopLocalCharacter();
            Effects.AttackSound.Play();

            ActivePauseMenu = new OnlinePauseMenuScreen(this);
            ScreenManager.AddScreen(ActivePauseMenu, null);
        }

        /// <summary>
        /// Clears the reference only when the closing menu is the current one, so a stale menu
        /// cannot clear a newer one.
        /// </summary>
        internal void OnPauseMenuClosed(OnlinePauseMenuScreen menu)
        {
            if (ActivePauseMenu == menu)
            {
                ActivePauseMenu = null;
            }
        }

        protected virtual void StopLocalCharacter()
        {
            Player localPlayer = Session.LocalPlayer;
            if (localPlayer != null
                && localPlayer.PlayerCharacter != null
                && localPlayer.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving)
            {
                localPlayer.PlayerCharacter.CurrentCharacterState = Character.CharacterState.Stopped;
            }
        }

        /// <summary>
        /// The GO prompt disappears as soon as the local player has pressed it.
        /// </summary>
        protected override bool ShowInstructionsPrompt
        {
            get { return !LocalGoPressed; }
        }

        /// <summary>
        /// Hidden on clients because only the host can start a swap.
        /// </summary>
        protected override bool ShowSwapTeamsPrompt
        {
            get { return NetworkManager.IsHost && base.ShowSwapTeamsPrompt; }
        }

        /// <summary>
        /// Always shows Back. The host also gets Swap Teams, when allowed, and a pulsing Again; a
        /// client sees Waiting for host instead.
        /// </summary>
        protected override void DrawScorePrompts(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // post-game prompt bar: back / < again! >. Only the host can start a
            // fresh round, so a client waits - and can leave again.
            float leftCenter = PromptBar.Left;
            PromptBar.DrawGlyph(spriteBatch, BButton, new Vector2(leftCenter, 650f), Color.White);
            PromptBar.DrawLabel(spriteBatch, font, BackText, new Vector2(leftCenter + PromptBar.LabelOffsetX, 660f), Color.White);

            if (ShowSwapTeamsPrompt)
            {
                float swapCenter = PromptBar.Center(font, SwapTeamsText);
                PromptBar.DrawGlyph(spriteBatch, XButton, new Vector2(swapCenter, 650f), Color.White);
                PromptBar.DrawLabel(spriteBatch, font, SwapTeamsText, new Vector2(swapCenter + PromptBar.LabelOffsetX, 660f), Color.White);
            }

            if (NetworkManager.IsHost)
            {
                // Math.Sin plus 1 ranges from 0 to 2, so the Again label's scale pulses between
                // 1.0 and 1.16, about 1.3 times per second.
                float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8d) + 1.0f;
                float insideScale = 1.0f + pulse * 0.08f;

                float rightCenter = PromptBar.Right(font, AgainText);
                PromptBar.DrawGlyph(spriteBatch, AButton, new Vector2(rightCenter, 650f), Color.White);
                PromptBar.DrawLabel(spriteBatch, font, AgainText, new Vector2(rightCenter + PromptBar.LabelOffsetX, 660f), Color.Yellow, insideScale);
            }
            else
            {
                // The waiting text is measured so PromptBar can place it on the right side.
                Vector2 waitingSize = font.MeasureString(WaitingForHostText);

                PromptBar.DrawLabel(spriteBatch, font, WaitingForHostText, new Vector2(PromptBar.RightOf(waitingSize.X), 660f), Color.Yellow);
            }
        }

        /// <summary>
        /// Adds Instructions overlays after the base draw: the local ready count once GO is
        /// pressed, and the host's waiting message.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            if (CurrentGamePlayState == GamePlayState.Instructions)
            {
                if (LocalGoPressed)
                {
                    string progress = string.Format(ReadyCountText,
                        CountPlayersPressedGo(), NetworkManager.Players.Count);

                    SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                    spriteBatch.Begin();
                    Vector2 progressSize = font.MeasureString(progress);
                    // The count is right-aligned to x = 1240, with a black copy offset by 2 pixels
                    // as a shadow.
                    Vector2 progressPosition = new Vector2(1240f - progressSize.X, 660f);
                    spriteBatch.DrawString(font, progress, progressPosition + new Vector2(2f, 2f), Color.Black);
                    spriteBatch.DrawString(font, progress, progressPosition, Color.Yellow);
                    spriteBatch.End();
                }

                // Shown on the host exactly when everyone has pressed GO but the start is still
                // blocked by a peer that is not ready or by too few players. It is centred at x =
                // 640.
                if (NetworkManager.IsHost && AllPlayersPressedGo()
                    && (!AllPeersReady() || NetworkManager.Players.Count < 2))
                {
                    SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                    spriteBatch.Begin();
                    Vector2 msgSize = font.MeasureString(WaitingForPlayersText);
                    spriteBatch.DrawString(font, WaitingForPlayersText, new Vector2(640f - msgSize.X / 2f, 600), Color.LightBlue);
                    spriteBatch.End();
                }
            }
        }
    }
}
