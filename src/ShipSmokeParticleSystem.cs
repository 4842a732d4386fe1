/*
 * Configures the smoke-trail particle type by filling in ParticleSettings for the
 * GPUParticleSystem base class. All velocities and gravity are zero, so each puff stays where it
 * was spawned while it spins slowly and swells from about 0.6–0.9 to 3–6 units over half a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    /// <summary>
    /// Custom particle system for creating the ship smoke effect.
    /// </summary>
    class ShipSmokeParticleSystem : GPUParticleSystem
    {
        public ShipSmokeParticleSystem(GemChaseGame game, Microsoft.Xna.Framework.Content.ContentManager content)
            : base(game, content)
        { }


        /// <summary>
        /// Set the properties that will control this particle system type.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/smoke";

            // Caps how many puffs can be alive at once across the whole system.
            settings.MaxParticles = 280;

            settings.Duration = TimeSpan.FromSeconds(0.5);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.EndVelocity = 0;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 0.6f;
            settings.MaxStartSize = 0.9f;

            settings.MinEndSize = 3f;
            settings.MaxEndSize = 6;


        }
    }
}
