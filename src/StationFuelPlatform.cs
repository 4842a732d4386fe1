/*
 * Represents a station platform that adds its Life to the engine's StationStatus when built and
 * takes it back out as it is damaged. While alive, Update emits a pair of blinking particles every
 * second. After death it emits occasional animated particles at random intervals, and Die adds one
 * burst plus up to seven debris pieces. Draw renders the model with a colour map and a normal map
 * through an effect whose parameters it sets on each call.
 */
using System;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{

    public class StationFuelPlatform : GameObject 
    {
        Texture2D m_NormalMap;

        /// <summary>
        /// Counts down by 0.01 per millisecond, so a reset value of 3 to 7 means 300 to 700 ms
        /// between attempts.
        /// </summary>
        float NextParticleTimer=0;

        int BlinkTimer=1000;

        public StationFuelPlatform(GameObjectManager manager, Model model, Texture2D colormap, Texture2D normalmap,Vector3 position)
            : base(manager, model, colormap,position)
        {
            HasNormalMap = true;
            m_NormalMap = normalmap;
            // The first box is a thin slab 7 units wide and deep and 1 high. The second is
            // narrower, 4 by 4, and reaches from 1 below Position to 0.5 above it.
            CollisionRects.Add(new BoundingBox(Position - new Vector3(3.5f,0.5f,3.5f), Position + new Vector3(3.5f, 0.5f, 3.5f)));
            CollisionRects.Add(new BoundingBox(Position - new Vector3(2f, 1f, 2f), Position + new Vector3(2f, 0.5f, 2f)));

            BlinkTimer = 1000;
            Life = 500;
            // Every platform adds its 500 to the shared total, so four platforms contribute 2000
            // to StationStatus.
            m_Manager.m_Engine.StationStatus += Life;
        }

        public override void Update(GameTime gameTime)
        {

            if (IsAlive)
            {
                BlinkTimer -= gameTime.ElapsedGameTime.Milliseconds;
                // Every 1000 ms, two particles are added at mirrored x offsets of ±0.9 from the
                // platform.
                if (BlinkTimer <= 0)
                {
                    BlinkTimer = 1000;
                    m_Manager.m_Engine.Particles.AddParticle(21, Position+new Vector3(0.9f,2.3f,-2.9f), Vector3.Zero, Vector3.Zero, false, MathHelper.PiOver2, 0, 40, 0.14f, 0, 0);
                    m_Manager.m_Engine.Particles.AddParticle(21, Position+new Vector3(-0.9f,2.3f,-2.9f), Vector3.Zero, Vector3.Zero, false, MathHelper.PiOver2, 0, 40, 0.14f, 0, 0);
        	}
            }
            else
            {
                NextParticleTimer -= 0.01f * gameTime.ElapsedGameTime.Milliseconds;
                if (NextParticleTimer <= 0)
                {
                    // Next(3) returns 0, 1 or 2, so about one attempt in three produces a
                    // particle.
                    if (m_Manager.random.Next(3) == 1)
                    {
                        m_Manager.m_Engine.Particles.AddAnimParticle(m_Manager.random.Next(3), Position+Vector3.Backward*0.6f, m_Manager.random.Next(100), 0, 100, 0, 3f);
                    }
                    NextParticleTimer = (3 + (float)m_Manager.random.NextDouble() * 4);
                    
                }
            }
        }


        /// <summary>
        /// The station total is reduced, by no more than the life the platform has left, before
        /// the base class applies the damage to the platform's own Life.
        /// </summary>
        public override void DrainLife(float amount)
        {
            // For example, with Life at 30 and a hit of 50, the station loses 30; once Life is 0
            // or below, it loses nothing more.
            m_Manager.m_Engine.StationStatus -= MathHelper.Min(amount, MathHelper.Max(Life, 0));
            base.DrainLife(amount);
        }

        public override void Die()
        {
            base.Die();
            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position+Vector3.Backward*0.6f, m_Manager.random.Next(100), 0, 100, 0, 3+(float)(m_Manager.m_Engine.random.NextDouble()*4));
            // Next(8) gives 0 to 7 and is evaluated once before the loop, so a platform may leave
            // no debris at all.
            for (int i = 0, count = m_Manager.random.Next(8); i < count; i++)
            {
                m_Manager.CreateStationDebris(Position);
            }
        }

        public override void Draw(Effect effect)
        {
            // The world matrix is a pure translation, so the model is drawn unrotated and unscaled
            // at Position.
            m_WorldMatrix = Matrix.CreateTranslation(Position);
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            effect.Parameters["vecLightDir"].SetValue(m_Manager.LightPosition);
            
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();

                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        // Each mesh part binds its own vertex and index buffers before drawing,
                        // under every pass of the current technique.
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[k].VertexOffset, 0, m_Model.Meshes[j].MeshParts[k].NumVertices,
                            m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }

            }
        }
    }
}
