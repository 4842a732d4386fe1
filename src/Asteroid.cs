/*
 * Moves a spinning asteroid each frame, marks it dead once it leaves the playfield, and checks it
 * for collisions. Update shifts the position by velocity times elapsed milliseconds and moves the
 * bounding sphere along. It then runs TestCollision, which asks BroadCollision about other
 * asteroids' spheres and then the player's first collision box. Only after a hit on that box does
 * it call DetailCollision against the player's remaining boxes. A hit calls Die, which pushes and
 * damages the nearby player and mines, plays sound and explosion effects, and adds a score emitter
 * unless the hit was with another asteroid. ReSpawn lets an instance be reused.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    public class Asteroid : GameObject
    {
        private Texture2D m_NormalMap;

        private float ParticleTimer;

        /// <summary>
        /// Euler angles in radians, grown by Update and fed to the X, Y and Z rotations in Draw.
        /// </summary>
        private Vector3 Rotation = Vector3.Zero;
        /// <summary>
        /// Movement per elapsed millisecond; for example (0, -0.01, 0) moves 0.16 units down the Y
        /// axis over a 16 ms frame.
        /// </summary>
        private Vector3 Velocity = Vector3.Zero;

        /// <summary>
        /// Collision sphere of radius 1.5 whose center Update moves to Position before each test;
        /// other asteroids read it in their own BroadCollision.
        /// </summary>
        internal BoundingSphere bsphere;

        /// <summary>
        /// box for the fast collision test
        /// </summary>
        private Vector3 BoundingBoxVolume = new Vector3(1.5f, 1.5f, 1.5f);

        /// <summary>
        /// Die reads this flag; BroadCollision sets it and ReSpawn resets it to true.
        /// </summary>
        private bool giveScore = true; //True if there is no collision with another asteroid


        public Asteroid(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, Vector3 Velocity)
            : base(manager, model, colormap, position)
        {
            m_NormalMap = normalmap;
            this.Velocity = Velocity;
            Life = 10;
            // Index 0 of CollisionRects is this box, and Update replaces that entry each frame, so
            // it must exist from construction. The half-extent 1.5 matches the sphere radius, so
            // the box encloses the sphere.
            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            bsphere = new BoundingSphere(position, 1.5f);
            Life = 1;
        }

        /// <summary>
        /// Detailed TriangleCollisionDetection
        /// </summary>
        /// <param name="nr"></param>
        /// <returns></returns>
        private int DetailCollision(int nr)
        {
            // 99999 acts as a mode value: only it runs the test, which returns 99999 on a hit and
            // -1 otherwise, so BroadCollision's check for a positive result means a hit.
            if(nr == 99999)
                for (int i = 1; i < m_Manager.m_Engine.player.CollisionRects.Count; i++)
                {
                    // Checking starts at index 1 because index 0 is the ship's rough hull, already
                    // tested in BroadCollision; any result other than Disjoint covers both overlap
                    // and full containment.
                    if (m_Manager.m_Engine.player.CollisionRects[i].Contains(bsphere) != ContainmentType.Disjoint)
                    {
                        m_Manager.m_Engine.player.DrainLife(10); //this is the penalty if you run into an asteroid
                        return 99999;
                    }
                }
            return -1;
        }

        /// <summary>
        /// Rough collision test
        /// </summary>
        /// <returns></returns>
        private bool BroadCollision()
        {
            //test collision with other asteroids
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                // Any Contains result other than Disjoint means the two spheres overlap or one
                // holds the other.
                if ((m_Manager.GameObjects[i] is Asteroid) && // if its an asteroid
                    m_Manager.GameObjects[i] != this && //check if it is another asteroid
                    ((Asteroid)m_Manager.GameObjects[i]).bsphere.Contains(bsphere) != ContainmentType.Disjoint) //if intersects
                {
                    giveScore = false; //then there was a collision with an older asteroid, no point give
                    return true;
                }
            }
            //Test collision with ship
            if (bsphere.Intersects(m_Manager.m_Engine.player.CollisionRects[0]))
            {
                //collision with simplified hull of ship, make detailed test
                if (DetailCollision(99999) > 0)
                {
                    giveScore = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Performs the collisiontest, detailed collisiontest
        /// </summary>
        private void TestCollision()
        {
            if (BroadCollision())
            {
                Die();
                // Extra animated particle placed 0.1 units along Vector3.Backward, on top of the
                // explosion Die already adds.
                m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.1f, 0, 0, 200, 0, 4);
                IsAlive = false;
            }
        }

        /// <summary>
        /// used to pop up a new asteroid
        /// </summary>
        /// <param name="position"></param>
        /// <param name="velocity"></param>
        public void ReSpawn(Vector3 position, Vector3 velocity)
        {
            Position = position;
            Velocity = velocity;
            // Resets the state that a collision or Die changes, so a reused instance starts with
            // one life, scoring on and alive.
            Life = 1;
            giveScore = true;
            IsAlive = true;
        }

        public override void Update(GameTime gameTime)
        {
            // The whole elapsed span in milliseconds, so a frame of a second or longer moves its
            // real length.
            int e = (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The int cast drops the fraction: a 16.7 ms frame counts as 16 ms, for both the move
            // and the rotation.
            Position += Velocity*(float)e;

            //kill asteroid if outside of playfield
            if (Position.Y < -80 ||
                Position.Y > 50 ||
                Position.X < -50 ||
                Position.X > 80)
                IsAlive = false;

            // Asteroids leaving the box (X -50..80, Y -80..50, Z unchecked) skip the collision
            // test and Die, so they vanish without explosion, damage or score.
            if (IsAlive)
            {
                // Each axis turns by 0.001 rad per ms, about one radian per second.
                Rotation += Vector3.One*0.001f*e;
                // The sphere must follow Position before TestCollision, which reads it.
                bsphere.Center = Position;
                TestCollision();

                // Rebuilt after the test from the new Position; CompleteBoundingBox is set to the
                // same box.
                CollisionRects[0] = new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume);
                CompleteBoundingBox = CollisionRects[0];
            }
        }

        public override void Die()
        {
            base.Die();

            //distance to player
            float d = Vector3.Distance(Position, m_Manager.m_Engine.player.Position);
            //damage player if he's too close
            if (d < 3.5f)
            {
                // Atan2 of the player-to-asteroid offset gives the angle pointing at the asteroid;
                // adding π reverses it, so the push points from the asteroid toward the player.
                // Strength falls linearly, e.g. d = 1.5 gives 0.002 × 2 = 0.004.
                m_Manager.m_Engine.player.AddShockVelocity((float)Math.Atan2((Position.Y - m_Manager.m_Engine.player.Position.Y), Position.X - m_Manager.m_Engine.player.Position.X) + (float)Math.PI,0.002f*(3.5f-d));
                // Damage scales from 25 at d = 0 down to 0 at d = 3.5; d = 1.75 drains 12.5.
                m_Manager.m_Engine.player.DrainLife((3.5f - d) / 3.5f * 25f);
            }

            //give shock velo to all nearby mines
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                if (m_Manager.GameObjects[i] is Mine && m_Manager.GameObjects[i] != this)
                {
                    d = Vector3.Distance(Position, m_Manager.GameObjects[i].Position);
                    //damage mine if it's too close
                    if (d < 3.5f)
                    {
                        (m_Manager.GameObjects[i] as Mine).AddShockVelocity((float)Math.Atan2((Position.Y - m_Manager.GameObjects[i].Position.Y), Position.X - m_Manager.GameObjects[i].Position.X) + (float)Math.PI, 0.002f * (3.5f - d));
                        // Same falloff as for the player but up to 150, so a mine 1.75 away loses
                        // 75.
                        m_Manager.GameObjects[i].DrainLife((3.5f - d) / 3.5f * 150f);
                    }
                }
            }

            //play drone when near
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20f)
            {
                // Next(3) yields 0 to 2, so one of the sound indices 4, 5 or 6 plays.
                m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1f);
            }

            //add explosion
            m_Manager.m_Engine.Particles.AddAnimParticle(0, Position + Vector3.Backward * (0.6f + m_Manager.random.Next(100)/1000f), m_Manager.random.Next(100), 0, 100, 0, 6);

            // False only after a hit with another asteroid, so those collisions give no score
            // emitter.
            if (giveScore)
            {
                m_Manager.m_Engine.AddScoreParticleEmitter(Position, 75);
            }

            m_Manager.m_Engine.StartShockEffect(Position, 0.4f, 0.002f);
        }

        public override void Draw(Effect effect)
        {
            // With XNA's row-vector order the asteroid rotates about X, then Y, then Z, and is
            // then moved to Position.
            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X)*Matrix.CreateRotationY(Rotation.Y)*Matrix.CreateRotationZ(Rotation.Z)*Matrix.CreateTranslation(Position);

            // Parameters are set once before the passes, since they stay the same for every pass
            // and mesh part.
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(this.color.ToVector4());

            for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
            {
                effect.CurrentTechnique.Passes[pass].Apply();

                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        // Each mesh part binds its own vertex and index buffers and draws its
                        // triangle list from its own offsets and counts.
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_Model.Meshes[j].MeshParts[k].VertexOffset, 0,
                            m_Model.Meshes[j].MeshParts[k].NumVertices,
                                m_Model.Meshes[j].MeshParts[k].StartIndex,
                                    m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }

            }
        }
    }
}
