/*
 * Carries a host's round setup from session to peers. FromCurrentGame reads the host's Globals
 * options and the positions of session characters into a RoundStartData. Serialize packs it into a
 * little-endian byte array, Parse rebuilds it field by field in the same order, and ApplyOptions
 * copies the options back into Globals on the receiving side. MazeState is a separate small record
 * of a grid position and direction, with a copy constructor for cloning a state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Steamworks;

namespace PlainSight
{
    public class MazeState
    {
        public MazeState(int tx, int ty, int td)
        {
            x = tx; y = ty; dir = td;
        }

        /// <summary>
        /// Copies all three fields, so the new state can change without affecting the source.
        /// </summary>
        public MazeState(MazeState s)
        {
            x = s.x; y = s.y; dir = s.dir;
        }

        public int x, y, dir;
    }

    /// <summary>
    /// Snapshot of every option + composition value the host uses to start
    /// a round, packed for the per-round sync packet. Each peer applies it
    /// (via ApplyOptions) so its gameplay engine runs the same rules as the
    /// host. ModeData is opaque per-mode bytes.
    /// </summary>
    public class RoundStartData
    {
        public int NpcCount;
        public int SmokeBombs;
        public bool StatuesEnabled;
        public int RoundLengthSeconds;
        public float VelocityFactor;
        public int NinjaSpeed;
        public int KnightSpeed;
        public int KingSpeed;
        public int QueenSpeed;
        public int PrincessSpeed;
        public int DeathRaceShotCount;
        public int SniperShotCooldown;
        public int SniperRadius;
        public int ThiefAssassinShotCount;
        /// <summary>
        /// Not set by FromCurrentGame; when null, Serialize writes length 0 and Parse hands back an
        /// empty array.
        /// </summary>
        public byte[] ModeData;

        public List<CSteamID> PlayerIds = new List<CSteamID>();
        public List<Vector2> PlayerSpawns = new List<Vector2>();
        public List<Vector2> NpcSpawns = new List<Vector2>();

        /// <summary>
        /// Capture the host's current options + the just-generated room's
        /// spawn layout into a packet payload.
        /// </summary>
        public static RoundStartData FromCurrentGame(NetGameSession session)
        {
            var rsd = new RoundStartData();
            // Characters are taken as players first, then NPCs, so the NPC count is what remains
            // after the player slots; for example, 10 characters and 4 slots give 6 NPCs.
            rsd.NpcCount = session.NetCharacters.Count - session.SlotIds.Count;
            rsd.SmokeBombs = Globals.OptionNinjaPartySmokeBombs;
            rsd.StatuesEnabled = Globals.OptionNinjaPartyStatues;
            rsd.RoundLengthSeconds = Globals.OptionRoundLength;
            rsd.VelocityFactor = Globals.OptionVelocityFactor;
            rsd.NinjaSpeed = Globals.OptionNinjaSpeed;
            rsd.KnightSpeed = Globals.OptionKnightSpeed;
            rsd.KingSpeed = Globals.OptionKingSpeed;
            rsd.QueenSpeed = Globals.OptionQueenSpeed;
            rsd.PrincessSpeed = Globals.OptionPrincessSpeed;
            rsd.DeathRaceShotCount = Globals.OptionDeathRaceShotCount;
            rsd.SniperShotCooldown = Globals.OptionSniperShotCooldown;
            rsd.SniperRadius = Globals.OptionSniperRadius;
            rsd.ThiefAssassinShotCount = Globals.OptionThiefAssassinShotCount;

            // Slot i is paired with character i, so the spawn lists line up index by index with
            // PlayerIds.
            for (int i = 0; i < session.SlotIds.Count; i++)
            {
                rsd.PlayerIds.Add(session.SlotIds[i]);
                rsd.PlayerSpawns.Add(session.NetCharacters[i].Position);
            }
            // This fills exactly NpcCount entries, which Serialize depends on because it writes no
            // separate count for NPC spawns.
            for (int i = session.SlotIds.Count; i < session.NetCharacters.Count; i++)
            {
                rsd.NpcSpawns.Add(session.NetCharacters[i].Position);
            }
            return rsd;
        }

        /// <summary>
        /// Write every option field into Globals so the gameplay engine reads
        /// the host's rules instead of the peer's local equivalents.
        /// </summary>
        public void ApplyOptions()
        {
            // Only the options are written here; the ID and spawn lists stay on this object for
            // the caller to use.
            Globals.OptionNinjaPartyNPCCount = NpcCount;
            Globals.OptionNinjaPartySmokeBombs = SmokeBombs;
            Globals.OptionNinjaPartyStatues = StatuesEnabled;
            Globals.OptionRoundLength = RoundLengthSeconds;
            Globals.OptionVelocityFactor = VelocityFactor;
            Globals.OptionNinjaSpeed = NinjaSpeed;
            Globals.OptionKnightSpeed = KnightSpeed;
            Globals.OptionKingSpeed = KingSpeed;
            Globals.OptionQueenSpeed = QueenSpeed;
            Globals.OptionPrincessSpeed = PrincessSpeed;
            Globals.OptionDeathRaceShotCount = DeathRaceShotCount;
            Globals.OptionSniperShotCooldown = SniperShotCooldown;
            Globals.OptionSniperRadius = SniperRadius;
            Globals.OptionThiefAssassinShotCount = ThiefAssassinShotCount;
        }

        public byte[] Serialize()
        {
            // The capacity is only a starting guess, since the stream grows as needed; each player
            // takes 16 bytes (8-byte ID plus two floats) and each NPC takes 8.
            using (var ms = new MemoryStream(64 + PlayerIds.Count * 16 + NpcSpawns.Count * 8))
            using (var bw = new BinaryWriter(ms))
            {
                // Values are narrowed to ushort, so each count, speed and time must fit in 0–65535
                // to come back unchanged after Parse.
                bw.Write((ushort)NpcCount);
                bw.Write((ushort)SmokeBombs);
                bw.Write((byte)(StatuesEnabled ? 1 : 0));
                bw.Write((ushort)RoundLengthSeconds);
                bw.Write(VelocityFactor);
                bw.Write((ushort)NinjaSpeed);
                bw.Write((ushort)KnightSpeed);
                bw.Write((ushort)KingSpeed);
                bw.Write((ushort)QueenSpeed);
                bw.Write((ushort)PrincessSpeed);
                bw.Write((ushort)DeathRaceShotCount);
                bw.Write((ushort)SniperShotCooldown);
                bw.Write((ushort)SniperRadius);
                bw.Write((ushort)ThiefAssassinShotCount);
                // The ushort length prefix lets Parse know how many opaque bytes to take before
                // the player block.
                bw.Write((ushort)(ModeData == null ? 0 : ModeData.Length));
                if (ModeData != null) bw.Write(ModeData);

                // The player count is stored in one byte, so it round-trips only for 0–255
                // players.
                bw.Write((byte)PlayerIds.Count);
                for (int i = 0; i < PlayerIds.Count; i++)
                {
                    bw.Write(PlayerIds[i].m_SteamID);
                    bw.Write(PlayerSpawns[i].X);
                    bw.Write(PlayerSpawns[i].Y);
                }
                // Without a count prefix, the NPC spawns must number exactly NpcCount. For
                // example, 4 players, 6 NPCs and no mode data give 32 fixed bytes plus 64 plus 48,
                // which is 144 bytes.
                foreach (var np in NpcSpawns) { bw.Write(np.X); bw.Write(np.Y); }
                return ms.ToArray();
            }
        }

        public static RoundStartData Parse(byte[] data)
        {
            var rsd = new RoundStartData();
            using (var br = new BinaryReader(new MemoryStream(data)))
            {
                // Reads must match the order and widths in Serialize exactly, or every later field
                // shifts; a truncated buffer makes the fixed-size reads throw
                // EndOfStreamException.
                rsd.NpcCount = br.ReadUInt16();
                rsd.SmokeBombs = br.ReadUInt16();
                rsd.StatuesEnabled = br.ReadByte() != 0;
                rsd.RoundLengthSeconds = br.ReadUInt16();
                rsd.VelocityFactor = br.ReadSingle();
                rsd.NinjaSpeed = br.ReadUInt16();
                rsd.KnightSpeed = br.ReadUInt16();
                rsd.KingSpeed = br.ReadUInt16();
                rsd.QueenSpeed = br.ReadUInt16();
                rsd.PrincessSpeed = br.ReadUInt16();
                rsd.DeathRaceShotCount = br.ReadUInt16();
                rsd.SniperShotCooldown = br.ReadUInt16();
                rsd.SniperRadius = br.ReadUInt16();
                rsd.ThiefAssassinShotCount = br.ReadUInt16();
                int modeLen = br.ReadUInt16();
                // ReadBytes returns fewer bytes than asked for if the stream ends early, instead
                // of throwing.
                rsd.ModeData = br.ReadBytes(modeLen);

                int playerCount = br.ReadByte();
                for (int i = 0; i < playerCount; i++)
                {
                    rsd.PlayerIds.Add(new CSteamID(br.ReadUInt64()));
                    // C# evaluates arguments left to right, so X is read before Y, in the same
                    // order Serialize wrote them.
                    rsd.PlayerSpawns.Add(new Vector2(br.ReadSingle(), br.ReadSingle()));
                }
                // The loop runs for the NpcCount value just read, because the packet has no count
                // of its own for NPC spawns.
                for (int i = 0; i < rsd.NpcCount; i++)
                    rsd.NpcSpawns.Add(new Vector2(br.ReadSingle(), br.ReadSingle()));
            }
            return rsd;
        }
    }
}
