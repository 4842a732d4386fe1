/*
 * Base class for scene objects that hold a position, an optional model with a color texture, a
 * world matrix, collision boxes and a life value, all tied to a shared manager that supplies the
 * graphics device and camera. The model constructor copies the model's absolute bone transforms
 * and scans every vertex buffer to build one bounding box shifted by the position. The
 * position-only constructor leaves that box at its default. Subclasses supply Update and Draw, and
 * can call DrawBounds to render each collision box as a line wireframe. DrawDepth renders the raw
 * mesh parts with an effect the caller supplies.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
    public abstract class GameObject
    {
        protected Model m_Model;
        protected Texture2D m_ColorMap;
        public BoundingBox CompleteBoundingBox;
        protected Matrix m_WorldMatrix;
        protected Matrix[] m_Bones;
        public Vector3 Position;
        /// <summary>
        /// BuildBoxCorners replaces these for each collision box and DrawBounds reads them right
        /// after, so they only ever describe the box most recently built.
        /// </summary>
        short[] index;
        VertexPositionColor[] points;
        BasicEffect shader;
        protected GameObjectManager m_Manager;
        protected float Life = 100f;
        public bool IsAlive = true;
        protected Color color = Color.White;
        public bool HasNormalMap = true;

        /// <summary>
        /// List of collision Rects
        /// </summary>
        public List<BoundingBox> CollisionRects = new List<BoundingBox>();
        public bool CollisionResponse = true;

        /// <summary>
        /// Constructor for objects without models or textures, will collision detect
        /// </summary>
        /// <param name="manager"></param>
        public GameObject(GameObjectManager manager, Vector3 position)
        {
            Position = position;
            m_Manager = manager;
            m_WorldMatrix = Matrix.Identity;
            // The manager's engine must already expose a GraphicsDevice here, because DrawBounds
            // relies on this BasicEffect.
            shader = new BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            CompleteBoundingBox = new BoundingBox();
        }

        /// <summary>
        /// Constructor for GamePiece with model, texture and collision box
        /// </summary>
        /// <param name="model"></param>
        /// <param name="colormap"></param>
        /// <param name="position"></param>
        public GameObject(GameObjectManager manager, Model model, Texture2D colormap,  Vector3 position)
        {
            m_Model = model;
            m_ColorMap = colormap;
            Position = position;
            m_Manager = manager;
            // The bone array is sized to the model's bone count, and the absolute transforms are
            // copied only once, at construction.
            m_Bones = new Matrix[m_Model.Bones.Count];
            m_Model.CopyAbsoluteBoneTransformsTo(m_Bones);

            m_WorldMatrix = Matrix.Identity;
            shader = new BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            // Position is assigned before this call because the computed box is offset by it.
            ComputeInitialBoundingBox();
        }

        /// <summary>
        /// Recalculates the initial bounding box from model and assets based on asset position
        /// </summary>
        protected void ComputeInitialBoundingBox()
        {
            // The box starts empty (Min above Max), so the merged result holds only the model's
            // vertices.
            CompleteBoundingBox = new BoundingBox(new Vector3(float.MaxValue), new Vector3(float.MinValue));
            for (int index = 0; index < m_Model.Meshes.Count; index++)
            {
                for (int part = 0; part < m_Model.Meshes[index].MeshParts.Count; part++)
                {
                    VertexPositionNormalTexture[] vertexData = new VertexPositionNormalTexture[m_Model.Meshes[index].MeshParts[part].VertexBuffer.VertexCount];
                    // Each vertex is read at the buffer's own stride into a
                    // VertexPositionNormalTexture, and only its Position is kept below.
                    m_Model.Meshes[index].MeshParts[part].VertexBuffer.GetData(0, vertexData, 0, vertexData.Length, m_Model.Meshes[index].MeshParts[part].VertexBuffer.VertexDeclaration.VertexStride);

                    Vector3[] vertPositions = new Vector3[vertexData.Length];
                    for (int i = 0; i < vertPositions.Length; i++)
                    {
                        vertPositions[i] = vertexData[i].Position;
                    }
                    // Each mesh part's box is merged into the running box, so the result encloses
                    // every part of every mesh.
                    CompleteBoundingBox = BoundingBox.CreateMerged(CompleteBoundingBox, BoundingBox.CreateFromPoints(vertPositions));
                }
            }

            // Only a translation is applied, with no bone or world rotation or scale. For example,
            // a model spanning -1 to 1 on X placed at X = 5 gets a box from 4 to 6.
            CompleteBoundingBox.Min += Position;
            CompleteBoundingBox.Max += Position;
        }

        public abstract void Update(GameTime gameTime);

        /// <summary>
        /// Draws the collision boxes and other bounds
        /// Currently draws collision boxes only
        /// </summary>
        /// <param name="myDevice"></param>
        protected void DrawBounds(GraphicsDevice myDevice)
        {
            // Each collision box is drawn separately, and an empty list draws nothing.
            for (int i = 0; i < CollisionRects.Count; i++)
            {
                BuildBoxCorners(i);
                shader.World = Matrix.Identity;
                shader.View = m_Manager.m_Engine.cam.View;
                shader.Projection = m_Manager.m_Engine.cam.Projection;
                shader.DiffuseColor = Color.Gold.ToVector3();
                for (int j = 0; j < shader.CurrentTechnique.Passes.Count; j++)
                {
                    shader.CurrentTechnique.Passes[j].Apply();
                    // Eight vertices and 24 indices give 12 line segments, the edges of one box.
                    myDevice.DrawUserIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, points, 0, 8, index, 0, 12);
                }
            }
        }

        /// <summary>
        /// Builds up the box corners
        /// </summary>
        /// <param name="boxindex"></param>
        protected void BuildBoxCorners(int boxindex)
        {
            points = new VertexPositionColor[8];
            Vector3[] corners = CollisionRects[boxindex].GetCorners();

            // GetCorners lists the Max.Z face first (0 to 3) and then the Min.Z face (4 to 7).
            // Swapping corners 0 and 1, and 4 and 5, puts the two top corners of each face before
            // its two bottom corners, which is the order the index pairs below assume.
            points[0] = new VertexPositionColor(corners[1], Color.Green);
            points[1] = new VertexPositionColor(corners[0], Color.Green);
            points[2] = new VertexPositionColor(corners[2], Color.Green);
            points[3] = new VertexPositionColor(corners[3], Color.Green);
            points[4] = new VertexPositionColor(corners[5], Color.Green);
            points[5] = new VertexPositionColor(corners[4], Color.Green);
            points[6] = new VertexPositionColor(corners[6], Color.Green);
            points[7] = new VertexPositionColor(corners[7], Color.Green);

            // The first four pairs outline one face, the next four outline the other face, and the
            // last four join matching corners across the two faces.
            index = new short[] { 0, 1, 0, 2, 1, 3, 2, 3, 4, 5, 4, 6, 5, 7, 6, 7, 0, 4, 1, 5, 2, 6, 3, 7 };
        }

        public abstract void Draw(Effect effect);

        /// <summary>
        /// Marks the object as dead, derived classes may override
        /// </summary>
        public virtual void Die()
        {
            IsAlive = false;
        }

        /// <summary>
        /// Life is only reduced while it is positive, so Die runs once. For example, from 100, four
        /// drains of 30 give 70, 40, 10 and then -20, which calls Die, and any later drains are
        /// ignored.
        /// </summary>
        public virtual void DrainLife(float amount)
        {
            if (Life > 0)
            {
                Life -= amount;
                if (Life <= 0)
                    Die();
            }
        }

        /// <summary>
        /// Draws the point of view of where the light is coming from
        /// </summary>
        /// <param name="effect"></param>
        public virtual void DrawDepth(Effect effect)
        {
            Matrix inverse = Matrix.Invert(m_WorldMatrix);
            // The camera here comes from the manager's Cam, not the engine's cam used in
            // DrawBounds.
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matInverseWorld"].SetValue(inverse);
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();

                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        // Each mesh part's vertex and index buffers are bound directly instead of
                        // using the model's own effects, so the supplied effect shades every part.
                        // m_Model must be set, which only the model constructor guarantees.
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[j].MeshParts[k].VertexOffset, 0, m_Model.Meshes[j].MeshParts[k].NumVertices, m_Model.Meshes[j].MeshParts[k].StartIndex, m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }

            }
        }
    }
}
