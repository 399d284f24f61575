using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace PlainSight.Pipeline
{
    // Build-time form of PlainSight.AnimationTextureData.
    public class AnimationSheetContent
    {
        public TextureContent Texture;
        public Rectangle[] Frames;
        public Rectangle[] BoundingBoxes;
    }

    // Cuts a sheet image into a row-major grid of FrameWidth x FrameHeight frames (left to right, then
    // top to bottom; a partial row or column at the edge is dropped). Frames are the frames' source
    // rectangles in the sheet. Each BoundingBox is the tight box of the frame's non-transparent pixels
    // (alpha > 0) RELATIVE TO THE FRAME'S TOP-LEFT CORNER, not the sheet's; a blank frame gets
    // Rectangle.Empty. The game draws a frame around its origin, the frame centre.
    [ContentProcessor(DisplayName = "Animation Sheet - PlainSight")]
    public class AnimationSheetProcessor : ContentProcessor<TextureContent, AnimationSheetContent>
    {
        [DefaultValue(96)]
        public int FrameWidth { get; set; } = 96;

        [DefaultValue(96)]
        public int FrameHeight { get; set; } = 96;

        public override AnimationSheetContent Process(TextureContent input, ContentProcessorContext context)
        {
            var texture = new TextureProcessor().Process(input, context);
            texture.ConvertBitmapType(typeof(PixelBitmapContent<Color>));
            var bitmap = (PixelBitmapContent<Color>)texture.Faces[0][0];
            var frames = new List<Rectangle>();
            var boxes = new List<Rectangle>();
            for (int y = 0; y + FrameHeight <= bitmap.Height; y += FrameHeight)
            {
                for (int x = 0; x + FrameWidth <= bitmap.Width; x += FrameWidth)
                {
                    int left = FrameWidth, top = FrameHeight, right = -1, bottom = -1;
                    for (int j = 0; j < FrameHeight; j++)
                    {
                        for (int i = 0; i < FrameWidth; i++)
                        {
                            if (bitmap.GetPixel(x + i, y + j).A != 0)
                            {
                                left = System.Math.Min(left, i);
                                right = System.Math.Max(right, i);
                                top = System.Math.Min(top, j);
                                bottom = System.Math.Max(bottom, j);
                            }
                        }
                    }
                    frames.Add(new Rectangle(x, y, FrameWidth, FrameHeight));
                    boxes.Add(right < 0 ? Rectangle.Empty : new Rectangle(left, top, right - left + 1, bottom - top + 1));
                }
            }
            return new AnimationSheetContent { Texture = texture, Frames = frames.ToArray(), BoundingBoxes = boxes.ToArray() };
        }
    }

    [ContentTypeWriter]
    public class AnimationSheetWriter : ContentTypeWriter<AnimationSheetContent>
    {
        protected override void Write(ContentWriter output, AnimationSheetContent value)
        {
            output.WriteObject(value.Texture);
            WriteRectangles(output, value.Frames);
            WriteRectangles(output, value.BoundingBoxes);
        }

        private static void WriteRectangles(ContentWriter output, Rectangle[] rectangles)
        {
            output.Write(rectangles.Length);
            foreach (var r in rectangles)
            {
                output.Write(r.X);
                output.Write(r.Y);
                output.Write(r.Width);
                output.Write(r.Height);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "PlainSight.AnimationTextureDataReader, PlainSight";
        }
    }

    // The particle library is a stand-in that draws nothing, so an effect has no settings: any
    // .particle file builds to an empty ProjectMercury.ParticleEffect.
    public class ParticleEffectContent
    {
    }

    [ContentImporter(".particle", DisplayName = "Particle Effect - PlainSight", DefaultProcessor = "PassThroughProcessor")]
    public class ParticleEffectImporter : ContentImporter<ParticleEffectContent>
    {
        public override ParticleEffectContent Import(string filename, ContentImporterContext context)
        {
            return new ParticleEffectContent();
        }
    }

    [ContentTypeWriter]
    public class ParticleEffectWriter : ContentTypeWriter<ParticleEffectContent>
    {
        protected override void Write(ContentWriter output, ParticleEffectContent value)
        {
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "ProjectMercury.ParticleEffectReader, PlainSight";
        }
    }
}
