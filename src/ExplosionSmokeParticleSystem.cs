using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace GemChase
{
    /// <summary>
    /// Custom particle system for creating the smoke that rises from
    /// the middle of a newly created explosion.
    /// </summary>
    class ExplosionSmokeParticleSystem : GPUParticleSystem
    {
        
      
        public ExplosionSmokeParticleSystem(GemChaseGame game, ContentManager content)
            : base(game, content)
        {
           
        }


        /// <summary>
        /// Sets up the smoke particle system's constant properties.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            // The texture name is loaded through the ContentManager passed to the constructor.
            settings.TextureName = "smoke";

            // 200 is the most particles that can be live at once; with each one lasting 4 seconds,
            // new ones are dropped once the pool is full.
            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            // Vertical speed can start at -10, so some smoke first sinks, and gravity of -20 keeps
            // pulling it down.
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;

            settings.Gravity = new Vector3(0, -20, 0);
            // 0 slows each particle to a stop by the end of its life.
            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Every puff starts at size 10 and grows to between 100 and 200.
            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
