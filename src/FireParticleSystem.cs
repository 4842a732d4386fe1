/*
 * Configures a GPU particle system with the fire texture whose particles get no velocity or
 * gravity from these settings, spin slowly either way and grow in place, for up to 500 particles
 * at once.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    class FireParticleSystem : GPUParticleSystem
    {
        public FireParticleSystem(GemChaseGame game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/fire";

            settings.MaxParticles = 500;

            settings.MinRotateSpeed = -1.5f;
            settings.MaxRotateSpeed = 1.5f;

            settings.Duration = TimeSpan.FromSeconds(4);
            settings.DurationRandomness = 3;

            // With both velocity ranges and gravity at zero, each particle swells where it was
            // emitted, from a start size of 1.5–3 to an end size of 10–13.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;

            settings.Gravity = new Vector3(0,0,0);

            // The minimum colour is red at a very low alpha of 10, and the maximum is opaque
            // white.
            settings.MinColor = new Color(255, 0, 0, 10);
            settings.MaxColor = new Color(255, 255, 255, 255);

            settings.MinStartSize = 1.5f;
            settings.MaxStartSize = 3;

            settings.MinEndSize = 10;
            settings.MaxEndSize = 13;
        }
    }
}
