/*
 * A collectible gem that spins in the 3D world and, once zapped, grows until it passes a size
 * limit and then awards its score. The constructor and Reset take a gem type from 1 to 6 and set
 * color, score and model from it. A master-gem flag overrides these with gold, a larger score and
 * a larger scale range, and Reset can be called again to reuse the gem. Update advances scale and
 * rotation each frame, calling GiveScore and clearing IsActive when a zapped gem passes MaxScale.
 * Draw rebuilds the world matrix and renders every mesh part with the caller's effect.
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
    public class Gem : GameObject
    {
        /// <summary>
        /// One-based type; subtracting one indexes the owner's GemModels and the engine's
        /// CollectedGems and NeededGems arrays.
        /// </summary>
        private int gemType;
        private Texture2D m_NormalMap;
        public bool IsZapped;
        public bool IsActive = true;
        private int Score;
        private SpawnPortal Owner;
        private bool isMasterGem = false;

        /// <summary>
        /// Euler angles in radians, randomized on reset and advanced in Update.
        /// </summary>
        Vector3 Rotation = new Vector3();
        /// <summary>
        /// Scale falls back toward its floor (1, or 8 for a master gem) while not zapped and grows
        /// while zapped. Passing MaxScale (3 or 20) triggers scoring.
        /// </summary>
        float Scale = 1;
        float MaxScale = 3;

        public Gem(GameObjectManager manager, SpawnPortal owner, int gemtype, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position)
            : base(manager, model, colormap, position)
        {
            CollisionResponse = false;
            Owner = owner;
            // Owner must be assigned before this call, because Reset reads Owner.GemModels.
            Reset(gemtype, false);
            m_NormalMap = normalmap;
            // The angles fall in [0, 7), just over one full turn of 2π, so gems start at varied
            // orientations. This matrix has no scale factor until Draw rebuilds it.
            Rotation.X = (float)m_Manager.random.NextDouble() * 7;
            Rotation.Y = (float)m_Manager.random.NextDouble() * 7;
            Rotation.Z = (float)m_Manager.random.NextDouble() * 7;
            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);
        }

        public void Reset(int gemtype, bool IsMasterGem)
        {
            isMasterGem = IsMasterGem;
            if (isMasterGem)
            {
                Scale = 8;
                MaxScale = 20;
            }
            else
            {
                Scale = 1;
                MaxScale = 3;
            }
            IsZapped = false;
            IsActive = true;
            // A gemtype outside 1 to 6 matches no case and leaves color and Score as they were.
            switch (gemtype)
            {
                case 1:
                    color = Color.BlueViolet;
                    Score = 1;
                    break;
                case 2:
                    color = Color.Red;
                    Score = 5;
                    break;
                case 3:
                    color = Color.Blue;
                    Score = 15;
                    break;
                case 4:
                    color = Color.Green;
                    Score = 20;
                    break;
                case 5:
                    color = Color.Yellow;
                    Score = 60;
                    break;
                case 6:
                    color = Color.Aqua;
                    Score = 100;
                    break;
            }
            // The master override comes after the switch, so the model is still chosen by gemtype.
            if (IsMasterGem)
            {
                color = Color.Gold;
                Score = 500;
            }
            gemType = gemtype;
            m_Model = Owner.GemModels[gemtype - 1];

            Rotation.X = (float)m_Manager.random.NextDouble() * 7;
            Rotation.Y = (float)m_Manager.random.NextDouble() * 7;
            Rotation.Z = (float)m_Manager.random.NextDouble() * 7;
            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);
        }

        private void GiveScore()
        {
            // The pickup sound plays only when the player is within 20 units.
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                m_Manager.m_Engine.PlaySound(12, 1);
            m_Manager.m_Engine.TakeGem(gemType);
            m_Manager.m_Engine.GameGUI.StartGUIGemOverlayEffect(gemType, color);
            // These checks run after TakeGem. A count one short of the needed number plays speech
            // 28, an equal count plays 29, and any other count plays a random line.
            if (m_Manager.m_Engine.CollectedGems[gemType - 1] == m_Manager.m_Engine.NeededGems[gemType - 1] - 1)
            {
                m_Manager.m_Engine.player.PlaySpeech(28, 1, true);
            }
            else
            {
                if (m_Manager.m_Engine.CollectedGems[gemType - 1] == m_Manager.m_Engine.NeededGems[gemType - 1])
                {
                    m_Manager.m_Engine.player.PlaySpeech(29, 1, true);
                }
                else
                {
                    // Next(11) yields 0 to 10, so 7 of 11 outcomes pick speech 18 to 24 and the
                    // other 4 pick speech 48 to 51.
                    if (m_Manager.random.Next(11) < 7)
                    {
                        m_Manager.m_Engine.player.PlaySpeech(18+m_Manager.random.Next(7), 1, true);
                    }
                    else
                    {
                        m_Manager.m_Engine.player.PlaySpeech(48+m_Manager.random.Next(4), 1, true);
                    }
                }
            }
            // Every gem portal's flag is cleared before the owner's is set, so the owner ends up
            // the only flagged portal.
            for (int i = 0; i < m_Manager.SpawnPortals.Count; i++)
            {
                if((m_Manager.SpawnPortals[i] as SpawnPortal).portalType == PortalType.GemPortal)
                    (m_Manager.SpawnPortals[i] as SpawnPortal).LastCollected = false;
            }
            Owner.LastCollected = true;
            Owner.EnableRespawn();
            // The animated particle type is 4, 5 or 6, placed 0.5 along Z from the gem.
            m_Manager.m_Engine.Particles.AddAnimParticle(4 + m_Manager.random.Next(3), new Vector3(Position.X, Position.Y, Position.Z + 0.5f), 100, 15, 5);
            m_Manager.m_Engine.AddScoreParticleEmitter(Position, Score);
            if (!isMasterGem)
            {
                // A normal gem emits 6 particles of size 0.1 and a master gem emits 25 of size
                // 0.5. Each particle drifts along a random unit direction in the XY plane divided
                // by 500.
                for (int i = 0; i < 6; i++)
                    m_Manager.m_Engine.Particles.AddParticle(m_Manager.random.Next(8), Position + (Vector3.Backward * 1), DirVectorFromAngle((float)m_Manager.random.NextDouble() * 7) / 500, Vector3.Zero, true, 500, 250, .1f, false, 0, 0, 0, -.005f + ((float)m_Manager.random.NextDouble() / 100), color);
            }
            else
            {
                for (int i = 0; i < 25; i++)
                    m_Manager.m_Engine.Particles.AddParticle(m_Manager.random.Next(8), Position + (Vector3.Backward * 1), DirVectorFromAngle((float)m_Manager.random.NextDouble() * 7) / 500, Vector3.Zero, true, 500, 250, .5f, false, 0, 0, 0, -.005f + ((float)m_Manager.random.NextDouble() / 100), color);
            }
            // Level completion is checked last, after the count and effects are updated.
            m_Manager.m_Engine.CheckLevelComplete(isMasterGem);
        }

        /// <summary>
        /// The vector lies in the XY plane: angle 0 gives (0, 1, 0) and π/2 gives (1, 0, 0).
        /// </summary>
        Vector3 DirVectorFromAngle(float angle)
        {
            return Vector3.Normalize(new Vector3((float)Math.Sin(angle), (float)Math.Cos(angle), 0));
        }

        public override void Update(GameTime gameTime)
        {
            if (IsZapped)
            {
                // Growth is 0.001 per millisecond. A normal gem goes from 1 past 3 in just over
                // 2000 ms, and a master gem from 8 past 20 in about 12000 ms.
                Scale += .001f * gameTime.ElapsedGameTime.Milliseconds;
                if (Scale > MaxScale)
                {
                    GiveScore();
                    IsActive = false;
                }
            }
            else
            {
                // Math.Max keeps an unzapped gem from shrinking below its base scale.
                if (!isMasterGem)
                    Scale = Math.Max(1.0f, Scale - (.001f * gameTime.ElapsedGameTime.Milliseconds));
                else
                    Scale = Math.Max(8.0f, Scale - (.001f * gameTime.ElapsedGameTime.Milliseconds));
            }
            // At 0.0003 radians per millisecond, each axis turns about 0.3 radians per second.
            Rotation.X += .0003f * gameTime.ElapsedGameTime.Milliseconds;
            Rotation.Y += .0003f * gameTime.ElapsedGameTime.Milliseconds;
            Rotation.Z += .0003f * gameTime.ElapsedGameTime.Milliseconds;
        }

        public override void Draw(Effect effect)
        {
            // XNA multiplies row vectors left to right, so scale is applied first, then rotations
            // about X, Y and Z, then translation to Position.
            m_WorldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            // For each pass, every mesh part's vertex and index buffers are bound and drawn
            // directly, so the custom effect and its parameters are the ones in use.
            for (int p = 0; p < effect.CurrentTechnique.Passes.Count; p++)
            {
                effect.CurrentTechnique.Passes[p].Apply();
                for (int i = 0; i < m_Model.Meshes.Count; i++)
                {
                    for (int j = 0; j < m_Model.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[i].MeshParts[j].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[i].MeshParts[j].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[i].MeshParts[j].VertexOffset, 0, m_Model.Meshes[i].MeshParts[j].NumVertices, m_Model.Meshes[i].MeshParts[j].StartIndex, m_Model.Meshes[i].MeshParts[j].PrimitiveCount);
                    }
                }
            }
            // The diffuse color is restored to white so later draws with the same effect don't
            // inherit the gem's tint.
            effect.Parameters["diffuseColor"].SetValue(Color.White.ToVector4());
        }
    }
}
