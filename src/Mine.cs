/*
 * Simulates a tumbling mine that drifts at a set velocity, bounces off other colliding objects and
 * explodes when it touches the player. Each Update moves it, rebuilds its single bounding box, and
 * runs a cheap broad test before the detailed one, whose result picks bounce, teleport or
 * explosion. Die spreads the blast, pushing and damaging the player and nearby mines by distance
 * and spawning particles, debris, sound and a shock effect. AddShockVelocity lets blasts push this
 * mine, and that push fades over time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    public class Mine : GameObject
    {
        Texture2D m_NormalMap;
        /// <summary>
        /// Angles in radians, advanced per millisecond by RotationSpeed and applied about X, Y then
        /// Z in Draw.
        /// </summary>
        Vector3 Rotation = Vector3.Zero;
        Vector3 RotationSpeed = Vector3.Zero;
        Vector3 Velocity = Vector3.Zero;
        public bool IsActive = true;
        /// <summary>
        /// Short push from nearby blasts, added to Velocity and eased back to zero each Update.
        /// </summary>
        Vector3 ShockVelocity = Vector3.Zero;

        public Mine(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, Vector3 Velocity)
            : base(manager, model, colormap, position)
        {
            m_NormalMap = normalmap;
            this.Velocity = Velocity;
            // BoundingBoxVolume is already set here because field initializers run before the
            // constructor body, so this is a 1×1×1 box centred on the mine.
            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            // All three axes start at the same random angle in [0, 7).
            Rotation = Vector3.One * (float)m_Manager.random.NextDouble() * 7f;
            // Each axis spins at .0005 to .0025 radians per millisecond.
            RotationSpeed.X = .0005f + (float)m_Manager.random.NextDouble() / 500f;
            RotationSpeed.Y = .0005f + (float)m_Manager.random.NextDouble() / 500f;
            RotationSpeed.Z = .0005f + (float)m_Manager.random.NextDouble() / 500f;
        }
        Vector3 BoundingBoxVolume = new Vector3(.5f, .5f, .5f);

        /// <summary>
        /// Returns 99999 when the mine touches the player, the GameObjects index of the first
        /// object it overlaps, or -1 for no hit, including when an active StationPortal has just
        /// teleported it.
        /// </summary>
        private int DetailCollision()
        {
            // Starts at 1 because BroadCollision has already tested the player's first box; the
            // remaining boxes give the exact check.
            for (int i = 1; i < m_Manager.m_Engine.player.CollisionRects.Count; i++)
			{
                if (CollisionRects[0].Intersects(m_Manager.m_Engine.player.CollisionRects[i])) return 99999;
			}

            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                if (m_Manager.GameObjects[i] != this && m_Manager.GameObjects[i].CollisionResponse)
                {
                    if (m_Manager.GameObjects[i] is StationPortal)
                    {
                        bool IsTeleporting = false;
                        if ((m_Manager.GameObjects[i] as StationPortal).IsActive)
                        {
                            IsTeleporting = CollisionRects[0].Intersects((m_Manager.GameObjects[i] as StationPortal).PortalRect);
                            if (IsTeleporting)
                            {
                                (m_Manager.GameObjects[i] as StationPortal).TeleportObject(this);
                                // A teleport counts as no collision, so the mine neither bounces
                                // nor explodes this frame.
                                return -1;
                            }
                        }
                    }

                    for (int j = 0; j < m_Manager.GameObjects[i].CollisionRects.Count; j++)
                    {
                        if (CollisionRects[0].Intersects(m_Manager.GameObjects[i].CollisionRects[j])==true) return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Other objects are tested against their CompleteBoundingBox only while the mine is
        /// moving; the player's first box is checked on every call, so a still mine can still go
        /// off.
        /// </summary>
        private bool BroadCollision()
        {
            if (Velocity != Vector3.Zero||ShockVelocity!=Vector3.Zero)
            {
                for (int i = 0; i < m_Manager.GameObjects.Count; i++)
                {
                    if (m_Manager.GameObjects[i] != this && m_Manager.GameObjects[i].CollisionResponse)
                    {
                        if (CollisionRects[0].Intersects(m_Manager.GameObjects[i].CompleteBoundingBox)) return true;
                    }
                }
            }

            if (CollisionRects[0].Intersects(m_Manager.m_Engine.player.CollisionRects[0])) return true;
            
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            int dt = gameTime.ElapsedGameTime.Milliseconds;
            if (IsAlive)
            {
                Rotation += RotationSpeed * (float)dt;
                // Moves ShockVelocity .003 of the way to zero per ms, about 5% per 16 ms frame.
                ShockVelocity = Vector3.Lerp(ShockVelocity, Vector3.Zero, .003f * dt);
                Position += (Velocity+ShockVelocity) * dt;
                // CompleteBoundingBox is kept equal to the single box so other objects' broad
                // tests see the moved mine.
                CollisionRects[0] = new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume);
                CompleteBoundingBox = CollisionRects[0];
                if (BroadCollision())
                {
                    int i = DetailCollision();
                    if (i >= 0)
                    {
                        if (i < 99999)
                        {
                            // Reverses both velocities and steps once more so the mine leaves the
                            // overlap before the next test.
                            Velocity *= -1f;
                            ShockVelocity *= -1f;
                            Position += (Velocity+ShockVelocity) * dt;
                        }
                        else
                        {
                            Die();
                            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * .1f, 0, 0, 200, 0, 4f);
                            IsAlive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the X and Y push instead of adding to it and leaves Z alone, so only the latest
        /// blast counts.
        /// </summary>
        public void AddShockVelocity(float angle, float strength)
        {
            ShockVelocity.X = (float)Math.Cos(angle) * strength;
            ShockVelocity.Y = (float)Math.Sin(angle) * strength;
        }

        public override void Die()
        {
            base.Die();
            float dist = Vector3.Distance(Position, m_Manager.m_Engine.player.Position);
            if (dist < 3.5f)
            {
                // Atan2 gives the angle from the player to the mine, and adding Pi aims the push
                // away from the mine. Push and damage both fall linearly to zero at 3.5 units,
                // e.g. at 1.5 units the push is .004 and the drain about 14.3.
                m_Manager.m_Engine.player.AddShockVelocity((float)Math.Atan2(Position.Y - m_Manager.m_Engine.player.Position.Y, Position.X - m_Manager.m_Engine.player.Position.X) + MathHelper.Pi, (3.5f - dist) * .002f);
                m_Manager.m_Engine.player.DrainLife((3.5f - dist)/3.5f*25f);
            }
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
			{
                if (m_Manager.GameObjects[i] is Mine && m_Manager.GameObjects[i]!=this)
                {
                    dist = Vector3.Distance(Position, m_Manager.GameObjects[i].Position);
                    if (dist < 3.5f)
                    {
                        (m_Manager.GameObjects[i] as Mine).AddShockVelocity((float)Math.Atan2(Position.Y - m_Manager.GameObjects[i].Position.Y, Position.X - m_Manager.GameObjects[i].Position.X) + MathHelper.Pi, (3.5f - dist) * .002f);
                        // Mines take six times the player's damage scale, e.g. about 85.7 at 1.5
                        // units.
                        m_Manager.GameObjects[i].DrainLife((3.5f - dist) / 3.5f * 150f);
                    }
                }
			}
            m_Manager.m_Engine.AddScoreParticleEmitter(Position, 15);
            // Plays one of sounds 4 to 6 at random, and only within 20 units of the player.
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20) m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1f);
            m_Manager.m_Engine.StartShockEffect(Position, .4f, .002f);
            m_Manager.m_Engine.Particles.AddAnimParticle(0, Position + Vector3.Backward * (.6f + (float)m_Manager.random.Next(100) / 1000), m_Manager.random.Next(100), 0, 100, 0, 6f);
            // Scatters 3 to 7 debris pieces at random points inside the mine's box.
            for (int i = 0, count = m_Manager.random.Next(5)+3; i < count; i++)
			{
                float x = MathHelper.Lerp(CollisionRects[0].Min.X, CollisionRects[0].Max.X, (float)m_Manager.random.NextDouble());
                float y = MathHelper.Lerp(CollisionRects[0].Min.Y, CollisionRects[0].Max.Y, (float)m_Manager.random.NextDouble());
                float z = MathHelper.Lerp(CollisionRects[0].Min.Z, CollisionRects[0].Max.Z, (float)m_Manager.random.NextDouble());
                m_Manager.CreateStationDebris(new Vector3(x, y, z));
			}
        }

        public override void Draw(Effect effect)
        {
            // XNA multiplies row vectors, so this rotates about X, then Y, then Z, then moves to
            // Position.
            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < m_Model.Meshes.Count; j++)  //for every ModelMesh in the Model's Meshes list
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++) //for every ModelMeshPart of that ModelMesh's MeshParts list
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);     //Set the vertex buffer to the current ModelMeshPart's info
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer; //Set the index buffer to the current ModelMesh's index buffer

                        //draw the current ModelMeshPart:
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[k].VertexOffset, 0, m_Model.Meshes[j].MeshParts[k].NumVertices, m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);


                    }
                }
            }
        }
    }
}
