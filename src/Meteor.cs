/*
 * A meteor that moves by its velocity each frame, leaves a particle trail, spins, and destroys
 * itself on its first hit against the player or a non-meteor object with collision response.
 * Update moves the meteor and refreshes its single collision box, then TestCollision runs
 * BroadCollision. BroadCollision filters by coarse boxes before DetailCollision checks individual
 * rects and applies damage. A hit calls Die, which pushes and damages the player and nearby mines,
 * plays a sound and adds an explosion particle. ReSpawn lets a retired instance be reused.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public class Meteor : GameObject
    {

        /// <summary>
        /// Sent to the shader in Draw alongside the color map.
        /// </summary>
        Texture2D m_NormalMap;
        private Vector3 Rotation = Vector3.Zero;
        private Vector3 Velocity = Vector3.Zero;
        /// <summary>
        /// Grows by 0.04 per elapsed millisecond, so a trail particle is emitted once more than 25
        /// ms have accumulated.
        /// </summary>
        private float ParticleTimer;
        //collision
        Vector3 BoundingBoxVolume = new Vector3(.5f, .5f, .5f);

        /// <summary>
        /// Life starts at 10, and the single collision box is a 1x1x1 cube centred on the position;
        /// Update overwrites index 0, so this Add must come first.
        /// </summary>
        public Meteor(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, Vector3 Velocity)
            : base(manager, model, colormap, position)
        {
            m_NormalMap = normalmap;
            this.Velocity = Velocity;
            this.Life = 10;

            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
        }

        /// <summary>
        /// The nr argument is either an index into GameObjects or the sentinel 99999 for the
        /// player. Only the first overlapping rect counts, and it drains the target's life.
        /// </summary>
        private int DetailCollision(int nr)
        {
            //-1 no collision, 1 collision with object, 99999 player hit            
            if (nr == 99999) 
            { //test for player                   
                // Starts at index 1 because the player's rect 0 is the coarse box already tested
                // in BroadCollision; the first overlap drains 10 from the player.
                for (int i = 1; i < m_Manager.m_Engine.player.CollisionRects.Count; i++)  //test player collrects for hit                
                {                    
                    BoundingBox target = m_Manager.m_Engine.player.CollisionRects[i];                    
                    if (target.Contains(this.CompleteBoundingBox)!=ContainmentType.Disjoint)
                    {
                        m_Manager.m_Engine.player.DrainLife(10f);
                        return 99999;
                    }                    
                }
            }
            else
            {
                if (m_Manager.GameObjects[nr].CollisionResponse)
                {
                    for (int i = 0; i < m_Manager.GameObjects[nr].CollisionRects.Count; i++)
                    {
                        // An active portal that overlaps the meteor teleports it and reports no
                        // collision, so the meteor survives instead of exploding.
                        if (m_Manager.GameObjects[nr] is StationPortal)
                        {
                            StationPortal p = (StationPortal)m_Manager.GameObjects[nr];
                            if (p.IsActive)
                                if (p.PortalRect.Contains(this.CompleteBoundingBox) != ContainmentType.Disjoint)
                                {
                                    p.TeleportObject(this);
                                    return -1;
                                }
                        }
                        // A hit on any of the object's rects drains 15 from that object.
                        if (m_Manager.GameObjects[nr].CollisionRects[i].Contains(this.CompleteBoundingBox) != ContainmentType.Disjoint)
                        {
                            m_Manager.GameObjects[nr].DrainLife(15f);
                            return 1;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Objects are tested before the player and the method returns on the first confirmed hit,
        /// so one meteor damages at most one target per frame.
        /// </summary>
        private bool BroadCollision()
        {            
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
                if (!(m_Manager.GameObjects[i] is Meteor) && m_Manager.GameObjects[i].CollisionResponse) //don't check on other meteors
                    if (m_Manager.GameObjects[i].CompleteBoundingBox.Contains(this.CompleteBoundingBox) != ContainmentType.Disjoint)
                        if (DetailCollision(i) > 0)
                            return true;
                
            // Relies on the player having at least one collision rect.
            if (this.CompleteBoundingBox.Intersects(m_Manager.m_Engine.player.CollisionRects[0]))
                if (DetailCollision(99999) > 0)
                    return true;
            return false;
        }

        private void TestCollision()
        {                    
            // IsAlive is cleared after Die, so Update stops testing collisions from the next frame
            // on.
            if (BroadCollision())
            {
                this.Die();
                m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.1f,0,0,200,0,4);
                this.IsAlive = false;
            }
       }

        /// <summary>
        /// Rotation and ParticleTimer are kept as they were; the collision box is rebuilt at the
        /// next Update before any test.
        /// </summary>
        public void ReSpawn(Vector3 position, Vector3 velocity)
        {
            this.Position = position;
            this.Velocity = velocity;
            this.IsAlive = true;            
            this.Life = 10;
        }

        public override void Update(GameTime gameTime)
        {
            // Milliseconds is only the millisecond component of the TimeSpan (0 to 999), and
            // velocities are in units per millisecond.
            int elapsedTime = gameTime.ElapsedGameTime.Milliseconds;

            this.ParticleTimer += 0.04f * elapsedTime;
            if (ParticleTimer > 1)
            {
                // Emission and movement run before the alive check below.
                m_Manager.MeteorParticles.AddParticle(this.Position, Vector3.Zero);
                ParticleTimer = 0;
            }
            
            // With a velocity of (0, -0.01, 0) over a 16 ms frame, the meteor moves 0.16 units
            // down.
            this.Position = this.Position + Velocity * elapsedTime;
           
            
            // Falling below Y = -50 retires the meteor without calling Die, so there is no
            // explosion and no damage.
            if (Position.Y < -50) this.IsAlive = false;
            if (IsAlive)
            {
                // Each axis turns 0.001 radians per millisecond, which is one radian per second.
                Rotation += Vector3.One * 0.001f * elapsedTime;

                this.CollisionRects[0] = new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume);
                // With only one rect, the complete box equals that rect.
                this.CompleteBoundingBox = this.CollisionRects[0];
                TestCollision();
            }
        }

        public override void Die()
        {
            base.Die();
            // Damage and push fall off linearly to zero at 3.5 units.
            float distance = Vector3.Distance(this.Position, m_Manager.m_Engine.player.Position);
            if (distance < 3.5f)
            {
                // Atan2 gives the angle from the player towards the meteor, and adding PI points
                // the push away from the blast. At distance 1.5 the strength is 2 * 0.002 = 0.004,
                // and the life drain is 2 / 3.5 * 25 ≈ 14.3.
                m_Manager.m_Engine.player.AddShockVelocity((float)Math.Atan2(this.Position.Y - m_Manager.m_Engine.player.Position.Y, this.Position.X - m_Manager.m_Engine.player.Position.X) + (float)Math.PI, (3.5f - distance) * 0.002f);
                m_Manager.m_Engine.player.DrainLife((3.5f - distance) / 3.5f * 25);     
            }
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)            
                if (m_Manager.GameObjects[i] is Mine)
                    if (m_Manager.GameObjects[i] != this)
                    {
                        distance = Vector3.Distance(this.Position, m_Manager.GameObjects[i].Position);
                        if (distance < 3.5f)
                        {
                            ((Mine)m_Manager.GameObjects[i]).AddShockVelocity((float)Math.Atan2(this.Position.Y - m_Manager.GameObjects[i].Position.Y, this.Position.X - m_Manager.GameObjects[i].Position.X) + (float)Math.PI, (3.5f - distance) * 0.002f);
                            // Mines take six times the player's scale; at distance 0.5 that is 3 /
                            // 3.5 * 150 ≈ 128.6.
                            m_Manager.GameObjects[i].DrainLife((3.5f - distance) / 3.5f * 150);                            
                        }
                    }
            if (Vector3.Distance(this.Position, m_Manager.m_Engine.player.Position) < 20)
            {
                // Picks sound 4, 5 or 6 at random, only within 20 units of the player.
                m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1f);
            }
            // The explosion sits 0.6 to 0.699 units towards Vector3.Backward (+Z), with a random
            // value from 0 to 99 as the third argument.
            m_Manager.m_Engine.Particles.AddAnimParticle(0, Position + Vector3.Backward * (0.6f+m_Manager.random.Next(100)/1000f),(float)m_Manager.random.Next(100), 0, 100, 0, 6);
        }

        public override void Draw(Effect effect)
        {
            // XNA uses row vectors, so the rotations apply X, then Y, then Z, before the
            // translation.
            this.m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y)
                                    * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            //set the color and normal textures.
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            // Mesh parts are drawn straight from their buffers, so the supplied effect is used
            // instead of the model's own effects.
            for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
            {
                effect.CurrentTechnique.Passes[pass].Apply();

                // Draw the model. A model can have multiple meshes, so loop.
                for (int i = 0; i < m_Model.Meshes.Count; i++)
                {
                    // Give the vertex and index buffer to the graphics card to render.
                    for (int j = 0; j < m_Model.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[i].MeshParts[j].VertexBuffer);

                        m_Manager.Graphics.Indices = m_Model.Meshes[i].MeshParts[j].IndexBuffer;
                        // VertexOffset is passed as the base vertex so that each part's indices
                        // resolve within the shared vertex buffer.
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_Model.Meshes[i].MeshParts[j].VertexOffset, 0,
                            m_Model.Meshes[i].MeshParts[j].NumVertices,
                            m_Model.Meshes[i].MeshParts[j].StartIndex,
                            m_Model.Meshes[i].MeshParts[j].PrimitiveCount);
                    }

                }
            }
        }
    }
}
