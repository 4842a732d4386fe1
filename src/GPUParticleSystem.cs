using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public class ParticleSettings
    {
        public string TextureName = null;
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0, MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0, MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        public float EndVelocity = 1;
        public Color MinColor = Color.White, MaxColor = Color.White;
        public float MinRotateSpeed = 0, MaxRotateSpeed = 0;
        public float MinStartSize = 100, MaxStartSize = 100;
        public float MinEndSize = 100, MaxEndSize = 100;
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }

    public abstract class GPUParticleSystem
    {
        protected GPUParticleSystem(GemChaseGame game, ContentManager content) { }
        protected abstract void InitializeSettings(ParticleSettings settings);
        public void Initialize() { }
        public void LoadContent() { }
        public void Update(GameTime gameTime) { }
        public void SetCamera(Matrix view, Matrix projection) { }
        public void Draw(GameTime gameTime) { }
        public void AddParticle(Vector3 position, Vector3 velocity) { }
    }
}
