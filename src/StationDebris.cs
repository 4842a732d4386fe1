/*
 * Flying station debris that moves in a straight line, spins, and trails smoke near its start.
 * Update moves it by velocity per millisecond, kills it once it is more than 60 units from where
 * it started, emits smoke at random intervals while it is within 20 units, and keeps a one-unit
 * bounding box centred on it for collisions. ReSpawn reuses a dead piece with a new start and
 * velocity, and Draw renders its model with the current Z spin.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace GemChase
{
    public class StationDebris : GameObject
    {
        private Texture2D m_NormalMap;
        private float ZRotation;

        private float NextParticleTimer;

        /// <summary>
        /// Units per millisecond, not per second; Update multiplies it by the elapsed milliseconds.
        /// </summary>
        private Vector3 velocity;
        public Vector3 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// The origin of the current flight; ReSpawn resets it so the range checks start over.
        /// </summary>
        private Vector3 StartPos;
        
        private float distance;

        public StationDebris(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position, Vector3 velocity)
            : base(manager, model, colormap, position)
        {
            CollisionResponse = false;
            this.StartPos = position;
            this.velocity = velocity;
            this.m_NormalMap = normalmap;

            // Both boxes are a cube one unit on a side around the spawn point. Update writes
            // CollisionRects[0], so this entry must exist.
            CollisionRects.Add(new BoundingBox(this.Position - Vector3.One * 0.5f, this.Position + Vector3.One * 0.5f));
            CompleteBoundingBox = new BoundingBox(this.Position - Vector3.One * 0.5f, this.Position + Vector3.One * 0.5f);
        }

        public void ReSpawn(Vector3 position, Vector3 velocity)
        {
            this.Position = position;
            this.StartPos = position;
            this.velocity = velocity;
            // Only position, flight origin, velocity and life are reset; the spin and the smoke
            // timer carry over.
            this.IsAlive = true;
        }

        /// <summary>
        /// This method updates the object. Overriden in order to update the particle effect
        /// </summary>
        /// <param name="gameTime">
        /// Snapshot of game timing values provided by the framework. The elapsed time value, 
        /// can be accessed by using the ElaspedGameTime property of the object.
        /// </param>
        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            Position += velocity * ms;

            Vector3.Distance(ref Position, ref StartPos, out distance);
            distance = System.Math.Abs(distance);
            // Past 60 units the piece stops updating and drawing until ReSpawn.
            if (distance > 60.0f)
                IsAlive = false;

            ZRotation += 0.01f * ms;
            // The smoke timer counts down 0.01 per millisecond, so a reset value of up to 2 puts
            // the next puff within 200 ms.
            NextParticleTimer -= 0.01f * ms;

            if (distance < 20.0f && NextParticleTimer <= 0)
            {
                m_Manager.SmokeParticles.AddParticle(Position, Vector3.Zero);
                NextParticleTimer = ((float)m_Manager.random.NextDouble()) * 2.0f;
            }

            CompleteBoundingBox.Min = this.Position - Vector3.One * 0.5f;
            CompleteBoundingBox.Max = this.Position + Vector3.One * 0.5f;
            // Overwrites the box added in the constructor, which must stay at index 0.
            CollisionRects[0] = CompleteBoundingBox;
        }

        /// <summary>
        /// This method draws the debris. Overriden in order to set the needed effect parameters.
        /// </summary>
        /// <param name="effect">The effect that is to be used by this mesh.</param>
        public override void Draw(Effect effect)
        {
            if (!IsAlive)
                return;
            // Uses only Z rotation and translation, so the model is drawn at its own scale.
            m_WorldMatrix = Matrix.CreateRotationZ(ZRotation) * Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue((m_WorldMatrix) * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);            
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < m_Model.Meshes.Count; ++j)
                {
                    for (int x = 0; x < m_Model.Meshes[j].MeshParts.Count; ++x)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[x].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[x].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[x].VertexOffset, 0, m_Model.Meshes[j].MeshParts[x].NumVertices, m_Model.Meshes[j].MeshParts[x].StartIndex, m_Model.Meshes[j].MeshParts[x].PrimitiveCount);
                    }
                }

            }
        }
    }
}
