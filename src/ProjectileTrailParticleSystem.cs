/*
 * Configures a GPU particle system for smoke trails using the smoke texture, with up to 1000
 * particles lasting around 3 seconds and growing from 2–4 to 5–15 in size.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    class ProjectileTrailParticleSystem : GPUParticleSystem
    {
        public ProjectileTrailParticleSystem(GemChaseGame game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(3);

            settings.DurationRandomness = 1.5f;

            // Set to 0.1, a small fraction of the emitter's velocity is added to the small random
            // drift of 0–1 sideways and −1 to 1 vertically.
            settings.EmitterVelocitySensitivity = 0.1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            // The minimum colour is an opaque blue-grey and the maximum is white at half alpha
            // (128).
            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 15;
        }
    }
}
