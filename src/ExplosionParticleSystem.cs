/*
 * Configures a GPU particle system for explosions. The only override fills a ParticleSettings with
 * the fire texture and a cap of 100 particles lasting about two seconds. The particles spread
 * sideways, start small and swell as they age.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace GemChase
{
    class ExplosionParticleSystem:GPUParticleSystem
    {
        public ExplosionParticleSystem(GemChaseGame game, ContentManager content): base(game, content)
        {
            
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "fire";

            settings.MaxParticles = 100;

            settings.Duration = TimeSpan.FromSeconds(2);

            // With randomness 1 and a 2-second base, particle lifetimes vary around that base
            // instead of all ending together.
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 20;
            settings.MaxHorizontalVelocity = 30;

            settings.MinVerticalVelocity = -20;
            settings.MaxVerticalVelocity = 20;

            settings.EndVelocity = 0;

            settings.MinColor = Color.DarkGray;
            settings.MaxColor = Color.Gray;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;

            // Source alpha added onto the destination gives additive blending, so overlapping
            // smoke brightens the scene and never darkens it.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;

        }
    }
}
