/*
 * Checks the sender and receiver of character movement messages against a body packed and unpacked
 * by hand with BinaryWriter and BinaryReader. The layout is a ushort sequence, position and target
 * as four floats, facing and velocity factor as floats, and a moving flag as one byte, 27 bytes in
 * all. The sender test feeds BuildUpdate one frame at a time, where null means nothing goes out.
 * The receiver test passes bodies to ApplyMessage and calls PreUpdate and PostUpdate to see when a
 * held order is taken and when a walk ends.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace PlainSight.Tests
{
    public class NetMovementTests
    {
        /// <summary>
        /// The decoded fields of one movement body, in the order they are read.
        /// </summary>
        struct Body
        {
            public ushort Sequence;
            public Vector2 Position, Target;
            public float Facing, VelocityFactor;
            public bool Moving;
        }

        /// <summary>
        /// Only elapsed time is set; the sender's timing is counted from these elapsed values.
        /// </summary>
        static GameTime Frame(double milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// BinaryReader reads little-endian; the final assert fails any body whose length is not 2
        /// + 4×4 + 4 + 4 + 1 = 27 bytes.
        /// </summary>
        static Body Read(byte[] data)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
            {
                Body body = new Body();
                body.Sequence = r.ReadUInt16();
                body.Position = new Vector2(r.ReadSingle(), r.ReadSingle());
                body.Target = new Vector2(r.ReadSingle(), r.ReadSingle());
                body.Facing = r.ReadSingle();
                body.VelocityFactor = r.ReadSingle();
                body.Moving = r.ReadByte() != 0;
                Assert.Equal(data.Length, (int)r.BaseStream.Position);
                return body;
            }
        }

        /// <summary>
        /// Writes the same layout, with the velocity factor always 1.
        /// </summary>
        static byte[] Write(ushort sequence, Vector2 position, Vector2 target, float facing, bool moving)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                w.Write(sequence);
                w.Write(position.X);
                w.Write(position.Y);
                w.Write(target.X);
                w.Write(target.Y);
                w.Write(facing);
                w.Write(1f);
                w.Write((byte)(moving ? 1 : 0));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 0 degrees points along +X and 90 along +Y.
        /// </summary>
        static Vector2 Heading(float degrees)
        {
            float radians = MathHelper.ToRadians(degrees);
            return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
        }

        [Fact]
        public void SenderSendsChangesReliablyUnderANewSequenceAndOtherwiseKeepsAlive()
        {
            using (GameHarness game = new GameHarness())
            {
                NetMovementSender sender = new NetMovementSender();
                Ninja ninja = new Ninja();
                ninja.Position = new Vector2(10, 20);
                bool reliable;

                // The first update always goes out; standing, it is a keep-alive aimed at where it stands.
                Body body = Read(sender.BuildUpdate(Frame(16), ninja, out reliable));
                Assert.False(reliable);
                Assert.Equal(0, body.Sequence);
                Assert.False(body.Moving);
                Assert.Equal(ninja.Position, body.Target);
                // Nothing has changed and too little time has passed for a keep-alive, so nothing
                // is built.
                Assert.Null(sender.BuildUpdate(Frame(16), ninja, out reliable));

                // Starting off is a new order, aimed 4000 units along the way.
                ninja.CurrentCharacterState = Character.CharacterState.Moving;
                ninja.Direction = Heading(0);
                body = Read(sender.BuildUpdate(Frame(16), ninja, out reliable));
                Assert.True(reliable);
                Assert.Equal(1, body.Sequence);
                Assert.True(body.Moving);
                // 4000 units along Heading(0) from (10, 20) gives (4010, 20).
                Assert.Equal(new Vector2(4010, 20), body.Target);

                // A turn waits until 100 ms after the last order; a slight turn is no order, and
                // 500 ms after the last send a keep-alive repeats the order's sequence.
                ninja.Direction = Heading(30);
                // 50 ms after order 1 the turn is held back; after another 50 ms, 100 ms in all,
                // it goes out as order 2.
                Assert.Null(sender.BuildUpdate(Frame(50), ninja, out reliable));
                body = Read(sender.BuildUpdate(Frame(50), ninja, out reliable));
                Assert.True(reliable);
                Assert.Equal(2, body.Sequence);
                ninja.Direction = Heading(35);
                // A 5° turn 100 ms after order 2 sends nothing; 400 ms later, 500 ms after that
                // send, a keep-alive goes out unreliably, still with sequence 2.
                Assert.Null(sender.BuildUpdate(Frame(100), ninja, out reliable));
                body = Read(sender.BuildUpdate(Frame(400), ninja, out reliable));
                Assert.False(reliable);
                Assert.Equal(2, body.Sequence);

                // A change of speed is an order; so is stopping, aimed where it stops.
                ninja.VelocityFactor = 0.5f;
                body = Read(sender.BuildUpdate(Frame(16), ninja, out reliable));
                Assert.True(reliable);
                Assert.Equal(3, body.Sequence);
                Assert.Equal(0.5f, body.VelocityFactor);
                // Stopping becomes order 4: not moving, and aimed at the current position.
                ninja.CurrentCharacterState = Character.CharacterState.Stopped;
                body = Read(sender.BuildUpdate(Frame(16), ninja, out reliable));
                Assert.True(reliable);
                Assert.Equal(4, body.Sequence);
                Assert.False(body.Moving);
                Assert.Equal(ninja.Position, body.Target);
            }
        }

        [Fact]
        public void ReceiverTakesEachOrderOnceDropsOlderOnesAndHoldsThemWhileTheCharacterIsBusy()
        {
            using (GameHarness game = new GameHarness())
            {
                NetMovementReceiver receiver = new NetMovementReceiver();
                Ninja ninja = new Ninja();

                // A stop order far off arrives at once, with the sender's facing.
                receiver.ApplyMessage(ninja, Write(5, new Vector2(100, 0), new Vector2(100, 0), 1f, false));
                Assert.Equal(new Vector2(100, 0), ninja.Position);
                Assert.Equal(1f, ninja.FacingAngle);

                // A move order from close by is driven toward its target, without a jump.
                receiver.ApplyMessage(ninja, Write(6, new Vector2(110, 0), new Vector2(4110, 0), 0f, true));
                receiver.PreUpdate(ninja);
                Assert.Equal(new Vector2(100, 0), ninja.Position);
                Assert.Equal(Character.CharacterState.Moving, ninja.CurrentCharacterState);
                Assert.Equal(1f, ninja.Direction.X, 4);

                // An older order is dropped; a repeat of this one only corrects a position that is far off.
                receiver.ApplyMessage(ninja, Write(5, new Vector2(-500, 0), new Vector2(-500, 0), 0f, false));
                Assert.Equal(new Vector2(100, 0), ninja.Position);
                // The repeat of 6 is 200 units off and moves the ninja to (300, 0), where the
                // earlier 10 units did not.
                receiver.ApplyMessage(ninja, Write(6, new Vector2(300, 0), new Vector2(4300, 0), 0f, true));
                Assert.Equal(new Vector2(300, 0), ninja.Position);

                // A stunned character holds the next order and takes it once it can move: a stop
                // in reach is walked to, and reached when passed.
                ninja.CurrentCharacterState = Character.CharacterState.IsStunning;
                // Order 7 waits while the ninja is stunning; PreUpdate leaves both its state and
                // its position alone.
                receiver.ApplyMessage(ninja, Write(7, new Vector2(320, 0), new Vector2(320, 0), 2f, false));
                receiver.PreUpdate(ninja);
                Assert.Equal(Character.CharacterState.IsStunning, ninja.CurrentCharacterState);
                Assert.Equal(new Vector2(300, 0), ninja.Position);
                ninja.CurrentCharacterState = Character.CharacterState.Stopped;
                // Once the ninja has stopped, PreUpdate takes order 7: the stop at (320, 0) is 20
                // units away, so the ninja walks to it.
                receiver.PreUpdate(ninja);
                Assert.Equal(Character.CharacterState.Moving, ninja.CurrentCharacterState);
                ninja.Position = new Vector2(325, 0);
                // At (325, 0) the ninja has passed 320 going +X, so PostUpdate puts it on the
                // target, stops it and applies facing 2.
                receiver.PostUpdate(ninja);
                Assert.Equal(new Vector2(320, 0), ninja.Position);
                Assert.Equal(Character.CharacterState.Stopped, ninja.CurrentCharacterState);
                Assert.Equal(2f, ninja.FacingAngle);

                // Sequence numbers wrap: 0 comes after 65535.
                NetMovementReceiver wrapped = new NetMovementReceiver();
                wrapped.ApplyMessage(ninja, Write(65535, Vector2.Zero, Vector2.Zero, 0f, false));
                wrapped.ApplyMessage(ninja, Write(0, new Vector2(0, 200), new Vector2(0, 200), 0f, false));
                Assert.Equal(new Vector2(0, 200), ninja.Position);
            }
        }
    }
}
