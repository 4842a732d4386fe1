/*
 * Controls a large ship that drifts toward a destination while slowly spinning, releases a set
 * number of fighters on a timer, and then flies away. Update counts down the release timer and
 * creates each fighter through the manager. After the last fighter, it waits on a fly-away timer,
 * then keeps moving its destination away each frame. Update also re-centres the single collision
 * box on the current position. Draw builds the world matrix from the accumulated rotation and
 * position, then renders every mesh part with the supplied effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    public class Mothership : GameObject
    {
        Texture2D m_NormalMap;
        float ShootShipTimer;
        Vector3 DestPosition;
        int FighterCount;
        float FlyAwayTimer;

        Vector3 Rotation = Vector3.Zero;
        public List<GameObject> FighterList = new List<GameObject>();

        /// <summary>
        /// Half-extents of the collision box, which spans 160 x 200 x 160 around Position.
        /// </summary>
        Vector3 BoundingBoxVolume = new Vector3(80, 100, 80);

        public Mothership(GameObjectManager manager, Model model,
            Texture2D colormap, Texture2D normalmap,
            Vector3 position, Vector3 destposition, int FighterCount)
            : base(manager, model, colormap, position)
        {
            m_NormalMap = normalmap;
            this.FighterCount = FighterCount;
            // Update overwrites index 0, so this box must be added here for that slot to exist.
            this.CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            // Timer units fall by 0.01 per millisecond, so the first fighter appears after 10 s
            // and each later one after 5 s, because the timer resets to 50.
            ShootShipTimer = 100;
            DestPosition = destposition;
        }

        public override void Update(GameTime gameTime)
        {
            int msec = gameTime.ElapsedGameTime.Milliseconds;

            if (FlyAwayTimer > 0)
            {
                FlyAwayTimer -= 0.001f * msec;
            }

            if (FighterCount > 0)
            {
                if (ShootShipTimer > 0)
                {
                    ShootShipTimer -= 0.01f * msec;
                    if (ShootShipTimer <= 0)
                    {//release new fighter
                        ShootShipTimer = 50;
                        // Range is 32 to 42 and angle is 0 to 2 pi; the offset passed is a point
                        // on a circle of that radius around (30, -30, 0) in the XY plane, e.g.
                        // angle 0 and range 32 give (62, -30, 0).
                        float range = 32 + (float)(m_Manager.random.NextDouble() * 10);
                        float angle = (float)(m_Manager.random.NextDouble() * 2 * Math.PI);
                        FighterList.Add(m_Manager.CreateFighter(this, this.Position + Vector3.Up * 20,
                            new Vector3(30 + (float)(Math.Cos(angle) * (range)), -30 + (float)(Math.Sin(angle) * range), 0), angle, range));
                        FighterCount--;
                        if (FighterCount == 0)
                        {
                            // Counts down at 0.001 per millisecond, so the ship waits 20 s after
                            // releasing its last fighter; a ship created with no fighters starts
                            // leaving at once.
                            FlyAwayTimer = 20;
                        }
                    }
                }
            }
            else
            {
                if (FlyAwayTimer <= 0)
                {
                    // Recomputed from the current position every frame, so the target keeps
                    // receding and the ship never arrives.
                    DestPosition = new Vector3(Position.X + 300, Position.Y, Position.Z - 1000);
                }
            }
            // Only motion and the collision box depend on IsAlive; the release and fly-away timers
            // above run regardless.
            if (IsAlive)
            {
                Rotation += Vector3.Up * 0.0001f * msec;
                // Moves a fixed fraction of the remaining distance each update (about 0.16% at 16
                // ms), so the ship slows as it nears the target.
                Position = Vector3.Lerp(Position, DestPosition, 0.0001f * msec);
                CollisionRects[0] = new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume);
                CompleteBoundingBox = CollisionRects[0];
            }
        }

        public override void Draw(Effect effect)
        {
            // Rotation is applied about X, then Y, then Z before the translation to Position.
            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);
            // These parameter names must exist in the effect passed in.
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            // For each pass, every mesh part is drawn directly from its own vertex and index
            // buffers, with VertexOffset as the base vertex, so the model's built-in effects are
            // not used.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[k].VertexOffset, 0,
                            m_Model.Meshes[j].MeshParts[k].NumVertices, m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }
            }
        }
    }
}
