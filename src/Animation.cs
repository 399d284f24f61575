/*
 * Loads a processed sprite-sheet asset and cuts out one clip of consecutive frames, with matching
 * bounding boxes, plus how the clip should play. Character constructors build many Animation
 * objects from one sheet by varying the start index and frame count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class AnimationTextureData
    {
        public Rectangle[] Frames;
        public Rectangle[] BoundingBoxes;
        public Texture2D Texture;
    }

    public class Animation
    {
        AnimationTextureData _animTexData;
        public Texture2D AnimationTexture;
        public int FrameCount;
        public Rectangle[] Frames;
        public Rectangle[] BoundingBoxes;
        public Vector2 Origin;
        public AnimationTypeEnum AnimationType;
        public AnimationDirectionEnum AnimationDirection;

        public enum AnimationTypeEnum
        {
            Looping,
            PingPong,
            OneShot
        };

        public enum AnimationDirectionEnum
        {
            Forward,
            Backward
        }

        /// <summary>
        /// Copies framecount entries from the sheet's frame and bounding-box arrays, starting at
        /// startingFrame; e.g. 13 frames from 91 takes indices 91 to 103. Both arrays must reach
        /// startingFrame + framecount, and framecount must be at least one, since Frames[0] is read
        /// for the origin.
        /// </summary>
        public Animation(string TextureName, int framecount, int startingFrame, AnimationTypeEnum animType)
        {
            TextureName = TextureName.ToLowerInvariant();
            _animTexData = Globals.ContentManager.Load<AnimationTextureData>(TextureName);
            AnimationTexture = _animTexData.Texture;
            var allFrames = _animTexData.Frames;
            var allBBs = _animTexData.BoundingBoxes;
            FrameCount = framecount;
            Frames = new Rectangle[framecount];
            BoundingBoxes = new Rectangle[framecount];
            for (var i = 0; i < FrameCount; i++)
            {
                Frames[i] = allFrames[i + startingFrame];
                BoundingBoxes[i] = allBBs[i + startingFrame];
            }

            Origin.X = Frames[0].Width / 2f;
            Origin.Y = Frames[0].Height / 2f;
            AnimationType = animType;
            AnimationDirection = AnimationDirectionEnum.Forward;
        }
    }
}
