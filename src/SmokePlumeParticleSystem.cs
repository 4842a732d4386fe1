/*
 * Configures the GPU particle system for smoke: these settings give particles no velocity or
 * gravity, a random spin, and growth over their lifetime.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    class SmokePlumeParticleSystem : GPUParticleSystem
    {
        public SmokePlumeParticleSystem(GemChaseGame game, ContentManager content) : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/smoke";

            settings.MaxParticles = 600;

            // Each particle lives 2 seconds, growing from a start size of 0.6 to 0.9 to an end
            // size of 3 to 6.
            settings.Duration = TimeSpan.FromSeconds(2);
    
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;

            settings.Gravity = new Vector3(0, 0, 0);
            settings.EndVelocity = 0;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = .6f;
            settings.MaxStartSize = .9f;

            settings.MinEndSize = 3f;
            settings.MaxEndSize = 6f;
        }
    }
}
