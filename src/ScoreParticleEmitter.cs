/*
 * Pays out a score value as a stream of on-screen score particles. Every 25 timer units, or 250 ms
 * at 0.1 per ms, it projects its 3D position to the screen and hands the manager a chunk of 10, 5
 * or 1, taking the largest that fits. Once Value reaches 0, the next tick clears IsActive. For
 * example, 17 pays 10, 5, 1 and 1, then deactivates on the fifth tick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    internal class ScoreParticleEmitter
    {
        private int Value;
        private float Timer;
        private Vector3 Position;
        private ScoreParticleManager Manager;
        public bool IsActive;

        public ScoreParticleEmitter(ScoreParticleManager manager, Vector3 position, int value)
        {
            this.Manager = manager;
            this.Position = position;
            this.Value = value;
            this.IsActive = true;
        }

        public void Update(int ms)
        {
            this.Timer -= 0.1f * ms;
            if (this.Timer < 0)
            {
                // Uses an identity world matrix because Position is already in world space, and
                // the projection is recomputed on each tick.
                Vector3 screenPosition = Manager.Game.GraphicsDevice.Viewport.Project(this.Position, Manager.Game.cam.Projection, Manager.Game.cam.View, Matrix.Identity);
                this.Timer = 25f;
                if (this.Value >= 10)
                {                    
                    this.Manager.AddScoreParticle(new Vector2(screenPosition.X, screenPosition.Y), 10);
                    this.Value -= 10;

                }
                else if (this.Value >= 5)
                {   
                    this.Manager.AddScoreParticle(new Vector2(screenPosition.X, screenPosition.Y), 5);
                    this.Value -= 5;
                }
                else if (this.Value >= 1)
                {
                    this.Manager.AddScoreParticle(new Vector2(screenPosition.X, screenPosition.Y), 1);
                    this.Value--;
                }
                else if (this.Value == 0)
                {
                    this.IsActive = false;
                }
            }
        }

    }
}
