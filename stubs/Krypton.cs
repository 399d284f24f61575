// Stand-in for the Krypton 2D lighting renderer: it holds the engine's lights and settings and
// draws no light map.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Krypton
{
    public enum LightMapSize
    {
        Full,
        Fourth,
        Eighth,
    }

    public class KryptonEngine
    {
        /// <summary>
        /// Unlike Krypton's engine, a DrawableGameComponent that loads the effect named by
        /// effectAssetName, this class is no component and ignores both arguments.
        /// </summary>
        public KryptonEngine(Game game, string effectAssetName)
        {
        }

        public List<Lights.ILight2D> Lights { get; } = new List<Lights.ILight2D>();
        public Color AmbientColor { get; set; }
        public Matrix Matrix { get; set; }
        public float Bluriness { get; set; }
        public CullMode CullMode { get; set; }
        public LightMapSize LightMapSize { get; set; }
        public bool SpriteBatchCompatablityEnabled { get; set; }

        public void Initialize()
        {
        }

        public void LightMapPrepare()
        {
        }

        public void Draw(GameTime gameTime)
        {
        }
    }

    public static class LightTextureBuilder
    {
        // A plain white size x size texture in place of the light's falloff texture.
        public static Texture2D CreatePointLight(GraphicsDevice device, int size)
        {
            Texture2D texture = new Texture2D(device, size, size);
            Color[] data = new Color[size * size];
            for (int i = 0; i < data.Length; i++)
                data[i] = Color.White;
            texture.SetData(data);
            return texture;
        }
    }
}

namespace Krypton.Lights
{
    public interface ILight2D
    {
    }

    public class Light2D : ILight2D
    {
        public Texture2D Texture { get; set; }
        public Vector2 Position { get; set; }
        public Color Color { get; set; }
        public float Range { get; set; }
        public float Intensity { get; set; }
        public float Angle { get; set; }
        public float Fov { get; set; }
        public bool IsOn { get; set; } = true;
    }
}
