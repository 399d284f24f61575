using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // Reads an animation sheet built by the content pipeline extension (pipeline/): the sheet texture,
    // then the frames' source rectangles and their bounding boxes (relative to each frame's top-left).
    public class AnimationTextureDataReader : ContentTypeReader<AnimationTextureData>
    {
        protected override AnimationTextureData Read(ContentReader input, AnimationTextureData existingInstance)
        {
            var data = existingInstance ?? new AnimationTextureData();
            data.Texture = input.ReadObject<Texture2D>();
            data.Frames = ReadRectangles(input);
            data.BoundingBoxes = ReadRectangles(input);
            return data;
        }

        private static Rectangle[] ReadRectangles(ContentReader input)
        {
            var rectangles = new Rectangle[input.ReadInt32()];
            for (int i = 0; i < rectangles.Length; i++)
            {
                rectangles[i] = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            }
            return rectangles;
        }
    }
}
