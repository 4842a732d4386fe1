/*
 * A gate whose middle passage blocks movement until OpenGate is called, and which closes again by
 * itself after OpenTime seconds. The constructor builds three collision boxes: two posts and the
 * passage box between them. They are aligned along Y when the rotation is zero and along X
 * otherwise, and the constructor also builds a textured quad for the gate effect. Update runs the
 * open countdown and puts the passage box back when it expires. It also eases the rotor spin and
 * the effect alpha toward their open or closed targets. Draw renders the body and the spinning
 * rotor with a caller-supplied effect; DrawGateEffect draws the translucent quad and, while the
 * gate is open, a countdown number over it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GemChase
{
    public class Gate : GameObject
    {
        //textures
        Texture2D m_NormalMap;

        //models
        Model m_RotorModel;

        //matrices
        protected Matrix m_RotorWorldMatrix;
        /// <summary>
        /// Absolute bone transforms of the rotor model, copied once in the constructor and combined
        /// with RotorTranslationMatrix for each mesh in Draw.
        /// </summary>
        protected Matrix[] m_RotorBones;
        /// <summary>
        /// Rebuilt on every Draw: spin about Y, then the gate's Z rotation, then translation to
        /// Position.
        /// </summary>
        Matrix RotorTranslationMatrix;

        /// <summary>
        /// Spin per millisecond, used as radians by CreateRotationY. It eases toward 0.01 while the
        /// gate is closed and toward 0 while it is open.
        /// </summary>
        float rotorrotationspeed;
        float rotorrotation;

        //infos
        internal bool IsActive = true;
        /// <summary>
        /// Remaining open time; while it is above zero the passage box is out of CollisionRects. It
        /// counts down 10 units per second.
        /// </summary>
        float InactivityTimer;
        internal int OpenTime;
        internal int TriggerID;
        /// <summary>
        /// For the collision layout only zero versus non-zero matters; Draw uses the actual value
        /// as the Z rotation.
        /// </summary>
        float RotationZ;

        /// <summary>
        /// Frame index for the effect quad. It advances 40 frames per second and wraps after 63.
        /// </summary>
        float AnimFrame;

        Texture2D geteeffecttexture;
        /// <summary>
        /// Effect quad opacity from 0 to 1. It changes by 0.001 per millisecond, so a full fade
        /// takes one second.
        /// </summary>
        float gateAlpha;

        Quad gatequad;

        VertexDeclaration quadVertexDecl;
        BasicEffect quadEffect;

        /// <summary>
        /// The passage box. OpenGate removes it by index, so it must stay the third entry in
        /// CollisionRects, after the two posts.
        /// </summary>
        internal BoundingBox GateRect;

        public Gate(GameObjectManager manager, Model model, Model rotormodel, Texture2D colormap, 
            Texture2D normalmap, Texture2D gateeffecttex, Vector3 position, int triggerid, int opentime, float rotation)
            : base(manager, model, colormap, position)
        {
            RotationZ = rotation;

            m_RotorModel = rotormodel;
            m_RotorBones = new Matrix[m_RotorModel.Bones.Count];
            m_RotorModel.CopyAbsoluteBoneTransformsTo(m_RotorBones);

            m_NormalMap = normalmap;
            OpenTime = opentime;
            TriggerID = triggerid;

            // With zero rotation each post is a 1-unit cube centred 2 units above or below
            // Position. The passage box spans Y from -1.5 to 1.5 relative to Position and is 0.4
            // thick in X, so it meets both posts.
            if (rotation == 0)
            {
                CollisionRects.Add(new BoundingBox(Position + Vector3.Up * 2 - new Vector3(0.5f, 0.5f, 0.5f), 
                    Position + Vector3.Up * 2 + new Vector3(0.5f, 0.5f, 0.5f)));
                CollisionRects.Add(new BoundingBox(Position - Vector3.Up * 2 - new Vector3(0.5f, 0.5f, 0.5f),
                    Position - Vector3.Up * 2 + new Vector3(0.5f, 0.5f, 0.5f)));
                GateRect = new BoundingBox(Position - Vector3.Up * 1 - new Vector3(0.2f, 0.5f, 0.5f), Position + Vector3.Up * 1 + new Vector3(0.2f, 0.5f, 0.5f));

                gatequad = new Quad(Position + Vector3.Right * 0.1f + Vector3.Down*0.2f, 0, Vector3.Backward, Vector3.Right, 4, 2, false);
            }
            else
            {
                // Same layout turned onto the X axis: posts centred 2 units left and right, and a
                // passage box spanning X from -1.5 to 1.5 and 0.4 thick in Y.
                CollisionRects.Add(new BoundingBox(Position + Vector3.Right * 2 - new Vector3(0.5f, 0.5f, 0.5f),
                    Position + Vector3.Right * 2 + new Vector3(0.5f, 0.5f, 0.5f)));
                CollisionRects.Add(new BoundingBox(Position - Vector3.Right * 2 - new Vector3(0.5f, 0.5f, 0.5f),
                    Position - Vector3.Right * 2 + new Vector3(0.5f, 0.5f, 0.5f)));
                GateRect = new BoundingBox(Position - Vector3.Right * 1 - new Vector3(0.5f, 0.2f, 0.5f), Position + Vector3.Right * 1 + new Vector3(0.5f, 0.2f, 0.5f));

                gatequad = new Quad(Position + Vector3.Up*0.1f + Vector3.Right * 0.2f, 0, Vector3.Backward, Vector3.Up, 4, 2, false);
            }
            // Added last, so it lands at index 2 after the two posts.
            CollisionRects.Add(GateRect);

            geteeffecttexture = gateeffecttex;

            // A separate BasicEffect draws the effect quad, because Draw's effect is supplied by
            // the caller. Its world is identity, so the quad's vertices are used in world
            // coordinates.
            quadEffect = new BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            quadEffect.World = Matrix.Identity;
            quadEffect.DiffuseColor = Color.White.ToVector3();
            quadEffect.TextureEnabled = true;
            
            quadVertexDecl = VertexPositionNormalTexture.VertexDeclaration;
        }

        public void OpenGate()
        {
            // Calls while the gate is already open are ignored, which also keeps the passage box
            // from being removed twice.
            if (InactivityTimer > 0) 
                return;

            // Removes the passage box by its position in the list; this depends on it being the
            // third entry.
            CollisionRects.RemoveAt(2);
            // Example: OpenTime 5 gives 50. Update subtracts 0.01 per millisecond, so the gate
            // stays open for 5000 ms.
            InactivityTimer = (float)(OpenTime) * 10;

            // The sound plays only when the player is within 20 units of the gate.
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
            {
                m_Manager.m_Engine.PlaySound(22, 1);
            }
        }

        public override void Update(GameTime gameTime)
        {
            int msecs = gameTime.ElapsedGameTime.Milliseconds;

            if (InactivityTimer > 0)
            {
                InactivityTimer -= 0.01f * msecs;
                // On expiry the timer is clamped to zero and the passage box is appended again,
                // restoring index 2. The closing sound plays only if the player is near.
                if (InactivityTimer <= 0)
                {
                    IsActive = true;
                    InactivityTimer = 0;
                    CollisionRects.Add(GateRect);

                    if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                    {
                        m_Manager.m_Engine.PlaySound(23, 1);
                    }
                }

                // Each update moves the speed the fraction 0.0001 * msecs of the way to its
                // target. A 16 ms frame closes 0.16% of the gap, so the rotor slows down and
                // speeds up gradually.
                rotorrotationspeed = MathHelper.Lerp(rotorrotationspeed, 0, 0.0001f * msecs);
                gateAlpha = Math.Max(0, gateAlpha - 0.001f * msecs);
            }
            else
            {
                gateAlpha = Math.Min(1f, gateAlpha + 0.001f * msecs);
                rotorrotationspeed = MathHelper.Lerp(rotorrotationspeed, 0.01f, 0.0001f * msecs);
            }

            // The angle accumulates without wrapping.
            rotorrotation += rotorrotationspeed * msecs;

            AnimFrame += 0.04f * msecs;
            if (AnimFrame > 63)
                AnimFrame = 0;

            // The quad receives the whole-number frame, 0 to 63.
            gatequad.Update((int)AnimFrame, false);
        }

        public override void Draw(Effect effect)
        {
            // Body: rotate about Z by the gate's rotation, then move to Position.
            m_WorldMatrix = Matrix.CreateRotationZ(RotationZ) * Matrix.CreateTranslation(Position);
            RotorTranslationMatrix = Matrix.CreateRotationY(rotorrotation) * Matrix.CreateRotationZ(RotationZ) *  Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix *
                    m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            // For the body, each pass is applied once before all mesh parts, because every part
            // uses the same world matrix.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();

                for (int j = 0; j < m_Model.Meshes.Count; j++)
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_Model.Meshes[j].MeshParts[k].VertexOffset, 0, m_Model.Meshes[j].MeshParts[k].NumVertices,
                            m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }

            }

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                for (int j = 0; j < m_RotorModel.Meshes.Count; j++)
                    for (int k = 0; k < m_RotorModel.Meshes[j].MeshParts.Count; k++)
                    {
                        // The rotor world matrix is set for each mesh, and the pass is applied
                        // with it before the mesh is drawn.
                        m_RotorWorldMatrix = m_RotorBones[m_RotorModel.Meshes[j].ParentBone.Index] * RotorTranslationMatrix;
                        effect.Parameters["matWorldViewProj"].SetValue(m_RotorWorldMatrix *
                                m_Manager.Cam.View * m_Manager.Cam.Projection);
                        effect.Parameters["matWorld"].SetValue(m_RotorWorldMatrix);
                        effect.CurrentTechnique.Passes[i].Apply();

                        m_Manager.Graphics.SetVertexBuffer(m_RotorModel.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_RotorModel.Meshes[j].MeshParts[k].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_RotorModel.Meshes[j].MeshParts[k].VertexOffset, 0, m_RotorModel.Meshes[j].MeshParts[k].NumVertices,
                            m_RotorModel.Meshes[j].MeshParts[k].StartIndex, m_RotorModel.Meshes[j].MeshParts[k].PrimitiveCount);
                    }

            }
        }

        public void DrawGateEffect(SpriteBatch spritebatch)
        {
            // Depth is tested but not written. Nearer geometry hides the translucent quad, but the
            // quad does not block anything drawn after it.
            m_Manager.Graphics.DepthStencilState = DepthStencilState.DepthRead;

            // Blend and rasterizer states are saved and restored afterwards; the depth state is
            // reset to Default instead.
            BlendState savedBlendState = m_Manager.m_Engine.GraphicsDevice.BlendState;
            RasterizerState savedRasterizerState = m_Manager.m_Engine.GraphicsDevice.RasterizerState;

            // Culling is off so the quad shows from both sides, and NonPremultiplied blending lets
            // quadEffect.Alpha fade it.
            m_Manager.m_Engine.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            m_Manager.m_Engine.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            quadEffect.View = m_Manager.m_Engine.cam.View;
            quadEffect.Projection = m_Manager.m_Engine.cam.Projection;

            quadEffect.Texture = geteeffecttexture;
            quadEffect.Alpha = gateAlpha;
            for (int i = 0; i < quadEffect.CurrentTechnique.Passes.Count; i++)
            {
                quadEffect.CurrentTechnique.Passes[i].Apply();

                // A single quad: 4 vertices and 2 triangles.
                m_Manager.m_Engine.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>
                                (PrimitiveType.TriangleList, gatequad.Vertices, 0, 4, gatequad.Indexes, 0, 2);

            }

            m_Manager.m_Engine.GraphicsDevice.BlendState = savedBlendState;
            m_Manager.m_Engine.GraphicsDevice.RasterizerState = savedRasterizerState;
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // The countdown shows only while the gate is open and no level-complete sequence is
            // running.
            if (InactivityTimer > 0 && m_Manager.m_Engine.LevelCompleteTimer == 0 && !m_Manager.m_Engine.GameIsLevelComplete)
            {
                // Half the text size is subtracted below, so the number is centred on the gate's
                // screen position.
                Vector2 measure = m_Manager.m_Engine.scoreFont.MeasureString(((int)InactivityTimer).ToString()) / 2;

                // Projects the gate's world position to screen pixels using the game camera.
                Vector3 spritepos = m_Manager.m_Engine.GraphicsDevice.Viewport.Project(
                    Position,
                    m_Manager.m_Engine.cam.Projection, m_Manager.m_Engine.cam.View, Matrix.Identity);

                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spritebatch.DrawString(m_Manager.m_Engine.scoreFont, ((int)InactivityTimer).ToString(), new Vector2(spritepos.X, spritepos.Y) - measure,
                    new Color(255, 255, 255, 100));
                spritebatch.End();
                // SpriteBatch.Begin changes device states, so the saved states are restored again
                // after End.
                m_Manager.m_Engine.GraphicsDevice.BlendState = savedBlendState;
                m_Manager.m_Engine.GraphicsDevice.RasterizerState = savedRasterizerState;
                m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }
    }
}
