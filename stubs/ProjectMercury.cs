// Plain stand-in for the ProjectMercury particle library: it keeps the effects it is given and draws nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury
{
    public class ParticleEffect
    {
        public void Initialise()
        {
        }

        public void LoadContent(ContentManager content)
        {
        }

        public void Trigger(Vector2 position)
        {
        }
    }

    // Runtime reader for the particles/*.particle assets (built by the pipeline extension; they carry no data).
    public class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            return existingInstance ?? new ParticleEffect();
        }
    }

    public class ParticleEffectManager
    {
        private readonly List<ParticleEffect> Effects = new List<ParticleEffect>();

        public ParticleEffectManager(Renderers.SpriteBatchRenderer renderer)
        {
        }

        public void Add(ParticleEffect effect)
        {
            Effects.Add(effect);
        }

        public bool Contains(ParticleEffect effect)
        {
            return Effects.Contains(effect);
        }

        public void Update(float deltaSeconds, bool paused)
        {
        }

        public void Draw(Matrix transform)
        {
        }
    }
}

namespace ProjectMercury.Renderers
{
    public class SpriteBatchRenderer
    {
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public void LoadContent(ContentManager content)
        {
        }
    }
}

// Only imported by using directives.
namespace ProjectMercury.Emitters
{
}

namespace ProjectMercury.Modifiers
{
}
