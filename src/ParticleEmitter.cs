/*
 * Spreads particles evenly along an object's path: each per-frame Update derives a velocity from
 * the move since the last call, adds particles at a fixed rate placed along that segment, and
 * carries unspent time into the next frame.
 */
namespace GemChase
{
    using Microsoft.Xna.Framework;
    using System;

    public class ParticleEmitter
    {
        float timeBetweenParticles;
        float timeLeftOver;
        GPUParticleSystem particleSystem;
        Vector3 previousPosition;

        public ParticleEmitter(GPUParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            this.timeBetweenParticles = 1f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
            {
                throw new ArgumentNullException("gameTime");
            }
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A zero-length frame emits nothing, which avoids dividing by zero, but the start
            // point still moves.
            if (elapsedSeconds > 0f)
            {
                Vector3 velocity = (newPosition - this.previousPosition) / elapsedSeconds;
                float timeToSpend = this.timeLeftOver + elapsedSeconds;
                // Example at 10 per second (0.1 s gap): 0.03 s left over and a 0.25 s frame give
                // particles at mu 0.28 and 0.68, leaving 0.08 s.
                for (float currentTime = -this.timeLeftOver; timeToSpend > this.timeBetweenParticles; currentTime += this.timeBetweenParticles)
                {
                    timeToSpend -= this.timeBetweenParticles;
                    float mu = (currentTime + this.timeBetweenParticles) / elapsedSeconds;
                    Vector3 position = Vector3.Lerp(this.previousPosition, newPosition, mu);
                    this.particleSystem.AddParticle(position, velocity);
                }
                this.timeLeftOver = timeToSpend;
            }
            this.previousPosition = newPosition;
        }
    }
}
