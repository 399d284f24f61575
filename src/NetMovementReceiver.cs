using System.IO;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    /// <summary>
    /// Receiver half of the per-character movement sync. Keeps the latest order's destination
    /// and the sender's facing, and drives the character toward the destination.
    ///
    /// Ordering: a packet with a newer sequence number is a new order; an older one (signed
    /// distance below 0 in ushort space) is dropped; a repeat of the current sequence is a
    /// keep-alive that may only correct the position and target.
    ///
    /// A character that cannot be driven (neither Moving nor Stopped) holds the new order and
    /// takes it the first frame it can. A stop order close enough to reach keeps the character
    /// moving until it reaches or passes the target; otherwise it arrives at once.
    /// </summary>
    public class NetMovementReceiver
    {
        private const float ArriveDistance = 3f;
        private const float SnapDistance = 60f;

        private bool HasReceived;
        private ushort LastSequence;
        private bool Moving;
        private bool StopPending;
        private Vector2 Target;
        private float OrderFacing;

        // Order held while the character cannot be driven; applied the first frame it can.
        private bool PendingApply;
        private Vector2 PendingSenderPos;
        private Vector2 PendingTarget;
        private float PendingFacing;
        private float PendingVelocityFactor;
        private bool PendingMoving;

        /// <summary>Only a moving or stopped character takes movement orders.</summary>
        private static bool CanDrive(Character c)
        {
            return c.CurrentCharacterState == Character.CharacterState.Moving
                || c.CurrentCharacterState == Character.CharacterState.Stopped;
        }

        public void ApplyMessage(Character c, byte[] data)
        {
            ushort sequence;
            Vector2 senderPos, target;
            float facing, velocityFactor;
            bool moving;
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                sequence = r.ReadUInt16();
                senderPos = new Vector2(r.ReadSingle(), r.ReadSingle());
                target = new Vector2(r.ReadSingle(), r.ReadSingle());
                facing = r.ReadSingle();
                velocityFactor = r.ReadSingle();
                moving = r.ReadByte() != 0;
            }

            if (HasReceived)
            {
                short delta = (short)(sequence - LastSequence);
                if (delta < 0) return; // reordered: a newer packet already landed
                if (delta == 0)
                {
                    // A move/stop order applies exactly once. A duplicate may still carry a
                    // newer position; only a drivable character may use it.
                    if (!CanDrive(c)) return;
                    if ((senderPos - c.Position).LengthSquared() > SnapDistance * SnapDistance)
                        c.Position = moving ? senderPos : target;
                    if (Moving && moving)
                    {
                        Target = target;
                        c.VelocityFactor = velocityFactor;
                    }
                    return;
                }
            }

            HasReceived = true;
            LastSequence = sequence;

            PendingSenderPos = senderPos;
            PendingTarget = target;
            PendingFacing = facing;
            PendingVelocityFactor = velocityFactor;
            PendingMoving = moving;

            if (CanDrive(c)) ExecuteOrder(c);
            else PendingApply = true;
        }

        private void ExecuteOrder(Character c)
        {
            PendingApply = false;
            OrderFacing = PendingFacing;

            if (PendingMoving)
            {
                Moving = true;
                StopPending = false;
                Target = PendingTarget;
                c.VelocityFactor = PendingVelocityFactor;
                // Snap when the gap is larger than SnapDistance; smaller gaps are closed by
                // driving toward the target.
                if ((PendingSenderPos - c.Position).LengthSquared() > SnapDistance * SnapDistance)
                    c.Position = PendingSenderPos;
            }
            else
            {
                Target = PendingTarget;
                var toTarget = Target - c.Position;
                float dist = toTarget.Length();
                bool passed = Vector2.Dot(toTarget, c.Direction) <= 0f;
                // Not moving, already close, too far to slide, or already passed:
                // arrive now and keep the sender's facing.
                if (!Moving || dist <= ArriveDistance || dist > SnapDistance || passed)
                {
                    Arrive(c);
                    return;
                }
                Moving = true;
                StopPending = true;
            }
        }

        /// <summary>Runs before the character's Update: held orders land here the frame the
        /// character becomes drivable, then the character is steered toward the target.</summary>
        public void PreUpdate(Character c)
        {
            if (!HasReceived) return;
            if (CanDrive(c))
            {
                if (PendingApply) ExecuteOrder(c);
            }
            if (!Moving || !CanDrive(c)) return;

            var toTarget = Target - c.Position;
            float dist = toTarget.Length();
            if (dist <= ArriveDistance)
            {
                if (StopPending) Arrive(c);
                else c.CurrentCharacterState = Character.CharacterState.Stopped;
                return;
            }

            c.Direction = toTarget / dist;
            c.FacingAngle = Utility.GetAngleBetweenPositions(c.Position, Target);
            c.CurrentCharacterState = Character.CharacterState.Moving;
        }

        /// <summary>Runs after Update: arrives once a pending stop's target has been reached
        /// or passed.</summary>
        public void PostUpdate(Character c)
        {
            if (!HasReceived || !Moving || !StopPending || !CanDrive(c)) return;

            if (Vector2.Dot(Target - c.Position, c.Direction) <= 0f) Arrive(c);
        }

        /// <summary>Snaps to the target, stops, and takes the order's facing.</summary>
        private void Arrive(Character c)
        {
            Moving = false;
            StopPending = false;
            c.Position = Target;
            c.CurrentCharacterState = Character.CharacterState.Stopped;
            c.FacingAngle = OrderFacing;
        }
    }
}
