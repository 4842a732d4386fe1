/*
 * Models a piece of debris that flies in a straight line from its spawn point, tumbling and
 * trailing smoke, and dies once it is more than 60 units from its start. Update moves and spins
 * it, emits smoke through the manager's SmokeParticles, and keeps a one-unit box around it for the
 * collision lists. Draw renders its model with the normal-mapped effect it is given. ReSpawn
 * brings back a dead instance with a new start point, velocity and model.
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
    public class FighterDebris : GameObject
    {
        private Texture2D m_NormalMap;

        private Vector3 Rotation = Vector3.Zero;
        /// <summary>
        /// Added to Position once per elapsed millisecond, so it is measured in world units per ms.
        /// </summary>
        private Vector3 velocity;
        private Vector3 StartPos;
        private float NextParticleTimer;
        private float distance;

        public Vector3 Velocity //The direction
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public FighterDebris(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, Vector3 velocity)
            : base(manager, model, colormap, position)
        {
            this.CollisionResponse = false;
            this.StartPos = position;

            this.velocity = velocity;
            this.m_NormalMap = normalmap;

            // The single collision box is a 1x1x1 cube centred on Position. Update replaces entry
            // 0 each frame so the box follows the debris.
            this.CollisionRects.Add(new BoundingBox(this.Position - Vector3.One * 0.5f, this.Position + Vector3.One * 0.5f));
            this.CompleteBoundingBox = new BoundingBox(this.Position - Vector3.One * 0.5f, this.Position + Vector3.One * 0.5f);
        }

        /// <summary>
        /// Revives the object at a new start point with a new velocity and model, so an existing
        /// instance can be reused.
        /// </summary>
        public void ReSpawn(Vector3 position, Vector3 velocity, Model model)
        {
            this.m_Model = model;
            this.Position = position;
            this.StartPos = position;
            this.velocity = velocity;
            this.IsAlive = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (!this.IsAlive)
                return;

            int ms = gameTime.ElapsedGameTime.Milliseconds;
            this.Position += velocity * (float)ms;
            Vector3.Distance(ref Position, ref StartPos, out distance);
            distance = Math.Abs(distance);

            // For example, at 0.05 units per ms the debris passes 60 units after 1200 ms and then
            // stops updating and drawing.
            if (distance > 60f)
            {
                this.IsAlive = false;
            }


            this.Rotation += (Vector3.One * 0.007f) * (float)ms;
            this.NextParticleTimer -= 0.01f * ms;
            

            // Smoke is emitted only over the first 20 units of flight. The next puff comes after a
            // random 0 to 2 timer units, which at 0.01 per ms is 0 to 200 ms.
            if (distance < 20f && NextParticleTimer <= 0f)
            {
                this.m_Manager.SmokeParticles.AddParticle(Position, Vector3.Zero);
                NextParticleTimer = (float)m_Manager.random.NextDouble() * 2f;
            }

            this.CompleteBoundingBox.Min = Position - Vector3.One * 0.5f;
            this.CompleteBoundingBox.Max = Position + Vector3.One * 0.5f;
            this.CollisionRects[0] = this.CompleteBoundingBox;
        }

        public override void Draw(Effect effect)
		{
            if (!this.IsAlive)
                return;

            // The debris spins about X first, then about Y, then moves to Position.
            this.m_WorldMatrix = (Matrix.CreateRotationX(this.Rotation.X) *
                                 Matrix.CreateRotationY(this.Rotation.Y) *
                                 Matrix.CreateTranslation(this.Position));

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            // Every pass of the current technique draws every part of every mesh from that part's
            // own vertex and index buffers.
            for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
            {
                effect.CurrentTechnique.Passes[j].Apply();

                for (int i = 0; i < this.m_Model.Meshes.Count; i++)
                {
                    for (int n = 0; n < this.m_Model.Meshes[i].MeshParts.Count; n++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(this.m_Model.Meshes[i].MeshParts[n].VertexBuffer);
                        m_Manager.Graphics.Indices = this.m_Model.Meshes[i].MeshParts[n].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            this.m_Model.Meshes[i].MeshParts[n].VertexOffset, 0,
                            this.m_Model.Meshes[i].MeshParts[n].NumVertices,
                            this.m_Model.Meshes[i].MeshParts[n].StartIndex,
                            this.m_Model.Meshes[i].MeshParts[n].PrimitiveCount);
                    }
                }
            }
        }
    }
}
