using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    /// <summary>
    /// Owner-side half of the per-character movement sync. The owner's own state machine decides
    /// Moving vs Stopped and the facing angle, so a packet carries the transitions plus a
    /// projected destination point; receivers move the character themselves between packets
    /// (NetMovementReceiver).
    ///
    /// Body layout: ushort seq, vec2 senderPos, vec2 targetPoint, float facingAngle,
    /// float velocityFactor, byte flags (1 = moving). NpcMove and ExtraMove prepend the
    /// character's id as a ushort.
    /// targetPoint = sender position + Direction * 4000 while moving, or the sender position
    /// while stopped. Start/stop, direction and speed changes go out reliable with a new
    /// sequence number; otherwise only an unreliable keep-alive is sent.
    /// </summary>
    public class NetMovementSender
    {
        public const float DefaultKeepAliveMilliseconds = 500f;
        public const float NpcKeepAliveMilliseconds = 5000f;
        private const float MinDirectionResendMilliseconds = 100f;
        private const float TargetProjectionDistance = 4000f;
        private static readonly float DirectionDotThreshold = (float)Math.Cos(MathHelper.ToRadians(12f));
        private const float SpeedResendThreshold = 0.1f;

        private readonly float KeepAliveMilliseconds;
        private ushort Sequence;
        private bool LastMoving;
        private Vector2 LastDirection;
        private float LastVelocityFactor;
        private float TimeSinceSend = float.MaxValue; // first BuildUpdate always sends
        private float TimeSinceDirectionSend;

        public NetMovementSender() : this(DefaultKeepAliveMilliseconds) { }

        public NetMovementSender(float keepAliveMilliseconds)
        {
            KeepAliveMilliseconds = keepAliveMilliseconds;
        }

        /// <summary>Returns the movement body to send, or null when nothing needs sending.
        /// A real state change comes back reliable, a keep-alive unreliable.</summary>
        public byte[] BuildUpdate(GameTime gameTime, Character c, out bool reliable)
        {
            float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            TimeSinceSend += elapsedMilliseconds;
            TimeSinceDirectionSend += elapsedMilliseconds;

            bool moving = c.CurrentCharacterState == Character.CharacterState.Moving;
            bool send = false;
            reliable = false;

            if (moving != LastMoving)
            {
                send = true;
                reliable = true;
            }
            else if (moving && TimeSinceDirectionSend >= MinDirectionResendMilliseconds)
            {
                // Direction changes must go out reliably or the receiver keeps moving along
                // the old heading until the next packet.
                if (Vector2.Dot(c.Direction, LastDirection) < DirectionDotThreshold
                    || Math.Abs(c.VelocityFactor - LastVelocityFactor) > SpeedResendThreshold)
                {
                    send = true;
                    reliable = true;
                }
            }

            if (!send && TimeSinceSend >= KeepAliveMilliseconds) send = true;
            if (!send) return null;

            if (reliable)
            {
                Sequence++;
                LastMoving = moving;
                LastDirection = c.Direction;
                LastVelocityFactor = c.VelocityFactor;
                TimeSinceDirectionSend = 0f;
            }
            TimeSinceSend = 0f;

            var dest = moving ? c.Position + c.Direction * TargetProjectionDistance : c.Position;
            using (var ms = new MemoryStream(32))
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Sequence);
                w.Write(c.Position.X);
                w.Write(c.Position.Y);
                w.Write(dest.X);
                w.Write(dest.Y);
                w.Write(c.FacingAngle);
                w.Write(c.VelocityFactor);
                w.Write((byte)(moving ? 1 : 0));
                return ms.ToArray();
            }
        }
    }
}
