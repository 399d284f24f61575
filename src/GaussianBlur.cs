/*
 * Blurs a texture into a render target in two passes. Weights and offsets for a symmetric kernel
 * are built on the CPU and loaded into the shader. The source is drawn with horizontal offsets
 * into an intermediate target, then that result is drawn with vertical offsets into the
 * destination. Each draw binds its target and afterwards restores whatever target was bound
 * before, so callers keep their own render target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace PlainSight
{
    // Helper for rendering a texture with a Gaussian blur effect.
    public class GaussianBlur
    {
        /// <summary>
        /// BlurTexture overwrites this before the weights are built, so on each call its value
        /// comes from the blurAmount argument.
        /// </summary>
        public float BlurAmount;

        SpriteBatch spriteBatch;
        Effect gaussianBlurEffect;
        RenderTarget2D rt;
        RenderTarget2D oldRT;

        Game Game;

        public GaussianBlur(Game game)
        {
            Game = game;

            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            // The loaded effect must expose sampleWeights and sampleOffsets array parameters;
            // SetBlurEffectParameters reads both by name.
            gaussianBlurEffect = Game.Content.Load<Effect>("effects\\gaussianblur");
            BlurAmount = 4;
        }

        public void BlurTexture(Texture2D sourceTexture, float blurAmount, RenderTarget2D targetTexture)
        {
            // Look up how big our texture is.
            BlurAmount = blurAmount;
            int width = sourceTexture.Width;
            int height = sourceTexture.Height;

            // Create the intermediate target on first use.
            if (rt == null )
            {
                // Built once from the first source's size and reused by every later call.
                rt = new RenderTarget2D(Game.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            }

            // Two pass Gaussian blur.
            SetBlurEffectParameters(1.0f / width, 0);

            // Run the horizontal pass.
            DrawWithEffect(sourceTexture, rt, gaussianBlurEffect);

            // Same kernel, now stepping along y only, so the second pass blurs the horizontally
            // blurred image vertically.
            SetBlurEffectParameters(0, 1.0f / rt.Height);

            // Run the vertical pass into the target.
            DrawWithEffect(rt, targetTexture, gaussianBlurEffect);
        }

        void DrawWithEffect(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            if (Game.GraphicsDevice.GetRenderTargets().Length > 0)
            {
                // Remembers the currently bound target so it can be put back after this pass.
                oldRT = (RenderTarget2D)Game.GraphicsDevice.GetRenderTargets()[0].RenderTarget;
            }
            else
            {
                oldRT = null;
            }
            
            Game.GraphicsDevice.SetRenderTarget(renderTarget);
            DrawWithEffect(texture, renderTarget.Width, renderTarget.Height, effect);
            // Restoring null returns drawing to the back buffer when no target was bound before.
            Game.GraphicsDevice.SetRenderTarget(oldRT);
        }

        void DrawWithEffect(Texture2D texture, int width, int height, Effect effect)
        {
            // Clears the target to black before the full-target quad is drawn through the effect.
            Game.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = gaussianBlurEffect.Parameters["sampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["sampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2();

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // Pairs are interleaved: each odd index holds a positive tap and the following
                // even index holds its mirror.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // Example: with dx of 1/512 and i of 0, the tap sits 1.5 texels to the right, and
                // i of 1 puts the next one at 3.5 texels.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Dividing by the total also cancels the constant factor in ComputeGaussian, so
                // only the shape of the exponential affects the result.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        // Computes a 1D Gaussian distribution sample, at the specified
        // distance from the center, using the BlurAmount setting.
        float ComputeGaussian(float n)
        {
            float theta = BlurAmount;
            // Example with theta 4: n of 0 gives about 0.1995, and n of 1 gives 0.1995 times
            // exp(-1/32), roughly 0.193, so near taps weigh almost the same.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
