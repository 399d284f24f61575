using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Steamworks;

namespace PlainSight
{
    /// <summary>
    /// Steam-session layer for a round: owns the NetCharacters registry (one id per gameplay
    /// character, mirrored in each character's NetworkId) and tracks which side drives each one.
    ///
    /// Movement-authority model:
    ///  * NPC characters have no Brain on clients; their motion, like that of remote players,
    ///    is driven by movement packets (NetMovementSender/NetMovementReceiver).
    ///  * NetworkManager.IsHost is the authority: the host keeps NPC brains and decides
    ///    stuns and kills.
    /// </summary>
    public class NetGameSession
    {
        public const ushort NoCharacter = ushort.MaxValue;

        /// <summary>Gameplay characters indexed by their synced id.</summary>
        public List<Character> NetCharacters = new List<Character>();
        /// <summary>Player slot -> Steam id for the current round.</summary>
        public List<CSteamID> SlotIds = new List<CSteamID>();
        /// <summary>This machine's own roster entry, if it has one in the round.</summary>
        public Player LocalPlayer;
        /// <summary>When false, kills do not raise the attacker's score.</summary>
        public bool AttackerScoresOnKill = true;

        /// <summary>Mode layers may override these to play their own sounds.
        /// Null means fall back to Effects.StunSound / Effects.KillSound.</summary>
        public Action<Character> StunSoundOverride;
        public Action<Character> KillSoundOverride;

        private NetMovementSender LocalMovementSender;
        private List<NetMovementSender> NpcSenders; // host side; character id = NpcBaseId + i
        private int NpcBaseId;
        private List<Player> Players = new List<Player>();
        private Dictionary<Character, NetMovementReceiver> Receivers = new Dictionary<Character, NetMovementReceiver>();
        private List<Character> LocalExtras = new List<Character>(); // registered as owned here
        private HashSet<Character> RemoteExtras = new HashSet<Character>(); // registered as driven elsewhere
        private List<NetMovementSender> ExtraSenders = new List<NetMovementSender>();

        /*=============================================================
         * Lobby roster
         *=============================================================*/

        /// <summary>One roster Player per lobby player (at most eight) with the slot's colour,
        /// all on the Ninja team.</summary>
        public static List<Player> BuildRosterPlayers()
        {
            var roster = new List<Player>();
            for (int i = 0; i < NetworkManager.Players.Count && i < NetworkManager.MaxPlayers; i++)
            {
                var p = new Player((PlayerIndex)i);
                p.PlayerColor = LobbyScreen.SlotColors[i];
                p.Team = Team.Ninja;
                roster.Add(p);
            }
            return roster;
        }

        /*=============================================================
         * Round assembly
         *=============================================================*/

        /// <summary>Assigns ids to the players' characters first, then to the world's NPCs
        /// (statues excluded). Characters not driven by this machine get a receiver; on clients
        /// NPCs also lose their brain.</summary>
        public void BuildRound(List<Player> players, List<CSteamID> slotIds, List<Character> worldCharacters)
        {
            NetCharacters.Clear();
            Receivers.Clear();
            LocalExtras.Clear();
            RemoteExtras.Clear();
            ExtraSenders.Clear();
            Players = players;
            SlotIds = new List<CSteamID>(slotIds);
            LocalPlayer = null;

            LocalMovementSender = new NetMovementSender();
            NpcSenders = NetworkManager.IsHost ? new List<NetMovementSender>() : null;

            for (int i = 0; i < players.Count; i++)
            {
                var c = players[i].PlayerCharacter;
                c.NetworkId = NetCharacters.Count;
                NetCharacters.Add(c);
                if (SlotIds[i] == NetworkManager.LocalId)
                    LocalPlayer = players[i];
                else
                    Receivers[c] = new NetMovementReceiver();
            }

            NpcBaseId = NetCharacters.Count;
            foreach (var ch in worldCharacters)
            {
                // Statues are not synced here.
                if (!ch.IsNPC || ch is Statue) continue;
                ch.NetworkId = NetCharacters.Count;
                NetCharacters.Add(ch);
                if (NetworkManager.IsHost)
                    NpcSenders.Add(new NetMovementSender(NetMovementSender.NpcKeepAliveMilliseconds));
                else
                {
                    ch.Brain = null;
                    Receivers[ch] = new NetMovementReceiver();
                }
            }
        }

        /// <summary>Registers a character added mid-round. Pass locallyOwned = true when this
        /// machine drives it and streams its movement.</summary>
        public void RegisterExtra(Character c, bool locallyOwned)
        {
            c.NetworkId = NetCharacters.Count;
            NetCharacters.Add(c);
            if (locallyOwned) { LocalExtras.Add(c); ExtraSenders.Add(new NetMovementSender()); }
            else { RemoteExtras.Add(c); Receivers[c] = new NetMovementReceiver(); }
        }

        /// <summary>Moves every player and NPC character to the spawn points of the round
        /// start data.</summary>
        public void ApplySpawnPositions(RoundStartData round)
        {
            for (int i = 0; i < round.PlayerSpawns.Count && i < NpcBaseId; i++)
                NetCharacters[i].Position = round.PlayerSpawns[i];
            for (int i = 0; i < round.NpcSpawns.Count && NpcBaseId + i < NetCharacters.Count; i++)
                NetCharacters[NpcBaseId + i].Position = round.NpcSpawns[i];
        }

        public Character FindCharacter(int networkId)
        {
            if (networkId < 0 || networkId >= NetCharacters.Count) return null;
            return NetCharacters[networkId];
        }

        public Player FindPlayerBySteamId(CSteamID id)
        {
            for (int i = 0; i < SlotIds.Count; i++)
                if (SlotIds[i] == id) return Players[i];
            return null;
        }

        /*=============================================================
         * Movement
         *=============================================================*/

        /// <summary>Streams every locally-owned character's movement state. No-op until a
        /// round is assembled (BuildRound resets the registry).</summary>
        public void SendMovement(GameTime gameTime)
        {
            if (LocalPlayer != null && LocalPlayer.PlayerCharacter != null)
            {
                bool reliable;
                byte[] payload = LocalMovementSender.BuildUpdate(gameTime, LocalPlayer.PlayerCharacter, out reliable);
                if (payload != null)
                    NetworkManager.SendToAll(NetMessageType.PlayerMove, payload, reliable);
            }

            if (NpcSenders != null) // host only; clients hold no NPC brains
            {
                for (int i = 0; i < NpcSenders.Count; i++)
                {
                    var npc = NetCharacters[NpcBaseId + i];
                    bool reliable;
                    byte[] body = NpcSenders[i].BuildUpdate(gameTime, npc, out reliable);
                    if (body != null)
                        NetworkManager.SendToAll(
                            NetMessageType.NpcMove, PrependId(NpcBaseId + i, body), reliable);
                }
            }

            // Extra characters owned by this machine.
            for (int i = 0; i < LocalExtras.Count; i++)
            {
                bool reliable;
                byte[] body = ExtraSenders[i].BuildUpdate(gameTime, LocalExtras[i], out reliable);
                if (body != null)
                    NetworkManager.SendToAll(
                        NetMessageType.ExtraMove, PrependId(LocalExtras[i].NetworkId, body), reliable);
            }
        }

        private static byte[] PrependId(int id, byte[] body)
        {
            var payload = new byte[body.Length + 2];
            payload[0] = (byte)(id & 0xFF);
            payload[1] = (byte)(id >> 8);
            Buffer.BlockCopy(body, 0, payload, 2, body.Length);
            return payload;
        }

        /// <summary>PlayerMove packets are matched to a player by the sender's Steam id.</summary>
        public void OnPlayerMove(CSteamID sender, byte[] data)
        {
            var p = FindPlayerBySteamId(sender);
            if (p == null || p.PlayerCharacter == null) return;
            NetMovementReceiver rx;
            if (Receivers.TryGetValue(p.PlayerCharacter, out rx))
                rx.ApplyMessage(p.PlayerCharacter, data);
        }

        /// <summary>NpcMove packets come only from the host.</summary>
        public void OnNpcMove(CSteamID sender, byte[] data)
        {
            if (sender != NetworkManager.HostId || NetworkManager.IsHost) return;
            ApplyIdTaggedMove(data, false);
        }

        /// <summary>ExtraMove packets are accepted from any sender; only extra characters
        /// registered with a receiver on this machine are driven.</summary>
        public void OnExtraMove(CSteamID sender, byte[] data)
        {
            ApplyIdTaggedMove(data, true);
        }

        private void ApplyIdTaggedMove(byte[] data, bool extrasOnly)
        {
            if (data.Length < 3) return;
            var c = FindCharacter(data[0] | (data[1] << 8));
            if (c == null) return;
            if (extrasOnly && !RemoteExtras.Contains(c)) return;
            NetMovementReceiver rx;
            if (!Receivers.TryGetValue(c, out rx)) return;
            var body = new byte[data.Length - 2];
            Buffer.BlockCopy(data, 2, body, 0, body.Length);
            rx.ApplyMessage(c, body);
        }

        /// <summary>Bracket a character's Update: drive it toward the received target before
        /// it updates, and finish a pending stop after it has moved.</summary>
        public void PreCharacterUpdate(Character c)
        {
            NetMovementReceiver rx;
            if (Receivers.TryGetValue(c, out rx)) rx.PreUpdate(c);
        }

        public void PostCharacterUpdate(Character c)
        {
            NetMovementReceiver rx;
            if (Receivers.TryGetValue(c, out rx)) rx.PostUpdate(c);
        }

        /*=============================================================
         * Actions
         *=============================================================*/

        public void SendAttack(Character c)
        {
            NetworkManager.SendToAll(NetMessageType.GameAttack, BuildActionPayload(c), true);
        }

        public void OnAttackMessage(CSteamID sender, byte[] data)
        {
            ApplyRemoteAction(sender, data, Character.CharacterState.Attacking);
        }

        public void SendSmokeBomb(Character c)
        {
            NetworkManager.SendToAll(NetMessageType.GameSmokeBomb, BuildActionPayload(c), true);
        }

        public void OnSmokeBombMessage(CSteamID sender, byte[] data)
        {
            ApplyRemoteAction(sender, data, Character.CharacterState.ThrowingSmokeBomb);
        }

        private static byte[] BuildActionPayload(Character c)
        {
            using (var ms = new MemoryStream(16))
            using (var w = new BinaryWriter(ms))
            {
                w.Write(c.Position.X);
                w.Write(c.Position.Y);
                w.Write(c.FacingAngle);
                return ms.ToArray();
            }
        }

        private void ApplyRemoteAction(CSteamID sender, byte[] data, Character.CharacterState state)
        {
            var p = FindPlayerBySteamId(sender);
            if (p == null || p.PlayerCharacter == null || data.Length < 12) return;
            var c = p.PlayerCharacter;
            if (c.CurrentCharacterState != Character.CharacterState.Moving
                && c.CurrentCharacterState != Character.CharacterState.Stopped) return;

            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                var pos = new Vector2(r.ReadSingle(), r.ReadSingle());
                float facing = r.ReadSingle();
                if ((pos - c.Position).LengthSquared() > 20f * 20f) c.Position = pos;
                c.FacingAngle = facing;
                c.CurrentCharacterState = state;
            }
        }

        /*=============================================================
         * Kills (host-authoritative)
         *=============================================================*/

        /// <summary>Host: broadcast the stun to the clients and apply it locally.</summary>
        public void BroadcastStun(Character victim, int durationMilliseconds)
        {
            if (victim.CurrentCharacterState == Character.CharacterState.IsStunning
                || victim.CurrentCharacterState == Character.CharacterState.Stunned) return;

            using (var ms = new MemoryStream(32))
            using (var w = new BinaryWriter(ms))
            {
                w.Write((ushort)victim.NetworkId);
                w.Write(victim.Position.X);
                w.Write(victim.Position.Y);
                w.Write(victim.FacingAngle);
                w.Write(durationMilliseconds);
                NetworkManager.SendToAll(NetMessageType.GameStun, ms.ToArray(), true);
            }
            ApplyStun(victim, victim.Position, victim.FacingAngle, durationMilliseconds);
        }

        public void OnStunMessage(CSteamID sender, byte[] data)
        {
            if (sender != NetworkManager.HostId || NetworkManager.IsHost || data.Length < 18) return;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                var c = FindCharacter(r.ReadUInt16());
                var pos = new Vector2(r.ReadSingle(), r.ReadSingle());
                float facing = r.ReadSingle();
                int duration = r.ReadInt32();
                if (c != null) ApplyStun(c, pos, facing, duration);
            }
        }

        /// <summary>Never restarts an in-progress stun.</summary>
        public void ApplyStun(Character victim, Vector2 position, float facing, int durationMilliseconds)
        {
            if (victim.CurrentCharacterState == Character.CharacterState.IsStunning
                || victim.CurrentCharacterState == Character.CharacterState.Stunned) return;

            victim.Position = position;
            victim.FacingAngle = facing;
            victim.StunDurationOverrideMilliseconds = durationMilliseconds;
            victim.CanAttackThisAnimationCycle = true;
            victim.CurrentCharacterState = Character.CharacterState.IsStunning;
            (StunSoundOverride ?? ((Action<Character>)(_ => Effects.StunSound.Play()))).Invoke(victim);
        }

        /// <summary>Host: broadcast the kill to the clients and apply it locally.</summary>
        public void BroadcastKill(Character victim, Character attacker)
        {
            if (victim == null || !victim.Alive || victim.HitPoints <= 0) return;

            using (var ms = new MemoryStream(32))
            using (var w = new BinaryWriter(ms))
            {
                w.Write((ushort)victim.NetworkId);
                w.Write(attacker == null ? NoCharacter : (ushort)attacker.NetworkId);
                w.Write(victim.Position.X);
                w.Write(victim.Position.Y);
                w.Write(victim.FacingAngle);
                NetworkManager.SendToAll(NetMessageType.GameKill, ms.ToArray(), true);
            }
            ApplyKill(victim, attacker, victim.Position, victim.FacingAngle);
        }

        public void OnKillMessage(CSteamID sender, byte[] data)
        {
            if (sender != NetworkManager.HostId || NetworkManager.IsHost || data.Length < 16) return;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                var victim = FindCharacter(r.ReadUInt16());
                ushort attackerId = r.ReadUInt16();
                var attacker = attackerId == NoCharacter ? null : FindCharacter(attackerId);
                var pos = new Vector2(r.ReadSingle(), r.ReadSingle());
                float facing = r.ReadSingle();
                if (victim != null) ApplyKill(victim, attacker, pos, facing);
            }
        }

        /// <summary>Kill application. NPC kills play only the stun sound; player kills also
        /// play the kill sound.</summary>
        public void ApplyKill(Character victim, Character attacker, Vector2 position, float facing)
        {
            if (victim == null || !victim.Alive || victim.HitPoints <= 0) return;

            victim.Position = position;
            victim.FacingAngle = facing;
            if (KillSoundOverride != null)
                KillSoundOverride.Invoke(victim);
            else if (victim.IsNPC)
                Effects.StunSound.Play();
            else
            {
                Effects.StunSound.Play();
                Effects.KillSound.Play();
            }

            if (attacker != null && AttackerScoresOnKill) attacker.Score++;
            victim.HitPoints -= 1000000;
        }

        /*=============================================================
         * Round end / scoreboard
         *=============================================================*/

        /// <summary>Host-built RoundOver body: every slot's score plus the winning slot (0xFF
        /// when there is none).</summary>
        public byte[] BuildRoundOver(int winnerSlot)
        {
            using (var ms = new MemoryStream(16))
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)Players.Count);
                foreach (var p in Players)
                    w.Write((byte)MathHelper.Clamp(p.PlayerCharacter == null ? 0 : p.PlayerCharacter.Score, 0, 255));
                w.Write(winnerSlot < 0 ? (byte)0xFF : (byte)winnerSlot);
                return ms.ToArray();
            }
        }

        /// <summary>Writes the scores into the local roster and returns the winning slot
        /// (-1 = none), or -1 for a packet that is too short.</summary>
        public int ParseRoundOver(byte[] data)
        {
            if (data.Length < 2) return -1;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                int count = r.ReadByte();
                for (int i = 0; i < count; i++)
                {
                    int score = r.ReadByte();
                    if (i < Players.Count && Players[i].PlayerCharacter != null)
                        Players[i].PlayerCharacter.Score = score;
                }
                int winner = r.ReadByte();
                return winner == 0xFF || winner >= Players.Count ? -1 : winner;
            }
        }
    }
}
