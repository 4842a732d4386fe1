/*
 * Planet game object drawn as a bump-mapped, cloud-covered model through a shader supplied by the
 * caller, plus a translucent atmosphere quad drawn with a BasicEffect. Update advances a shader
 * clock and spins the planet slowly about its local up axis. Draw rebuilds the world matrix from
 * Scale, Rotation and Position and sets every shader parameter before drawing. The planet takes no
 * part in collisions.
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
    public class Planet : GameObject
    {
        public Color AmbientColor = Color.Red;
        public float AmbientIntensity = 0.15f;
        public Quaternion Rotation;
        private float scale;
        public Vector3 Scale;
        private float time;
        Texture2D bumpMapTexture;
        Texture2D cloudMapTexture;
        Texture2D atmosphere;
        Quad quad;
        VertexDeclaration quadVertexDecl;
        BasicEffect quadEffect;
        public float cloudSpeed = 0.001f;
        public float cloudHeight = 0.0005f;
        public float cloudShadowIntensity = 0.5f;


        public Planet(GameObjectManager manager, Model model, Vector3 position, Texture2D colorMap, Texture2D bumpMap, Texture2D cloudMap, Texture2D atmos)
            : base(manager, model, colorMap, position)
        {
                                                                              // Lasershot skips objects with this set to false, so
                                                                              // shots pass through the planet.
                                                                              CollisionResponse = false;

            atmosphere = atmos;
            bumpMapTexture = bumpMap;
            cloudMapTexture = cloudMap;

            scale = 140;
            Scale = Vector3.One*scale;
            Rotation = new Quaternion(0, 0, 0, 1);

            // The atmosphere quad is 400 by 400 units at the planet's position, around a model
            // scaled by 140.
            quad = new Quad(Position, -1, Vector3.Backward, Vector3.Up, 400.0f, 400.0f, false);

            quadEffect = new BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            quadEffect.World = Matrix.Identity;

            // The atmosphere tint is picked once per planet, either white or green.
            if (m_Manager.random.Next(2) == 0)
                quadEffect.DiffuseColor = Color.White.ToVector3();
            else
                quadEffect.DiffuseColor = Color.Green.ToVector3();

            quadEffect.TextureEnabled = true;
            quadVertexDecl = VertexPositionNormalTexture.VertexDeclaration;
        }

        public override void Update(GameTime gameTime)
        {
            // The clock gains 5 units per second and wraps to 0 after passing 1000, about 200
            // seconds.
            time += 0.005f * gameTime.ElapsedGameTime.Milliseconds;
            if (time > 1000)
                time = 0;

            // The turn is a fixed amount per call, not scaled by elapsed time, so the spin speed
            // follows the frame rate.
            Rotate(Vector3.Up, -0.0001f);
        }

        public virtual void Rotate(Vector3 axis, float angle)
        {
            //rotate around the axis, from this object's perspective
            axis = Vector3.Transform(axis, Matrix.CreateFromQuaternion(Rotation));

            // Multiplying on the left applies the new turn after the existing rotation;
            // normalizing stops rounding error from building up over many small turns.
            Rotation = Quaternion.Normalize(Quaternion.CreateFromAxisAngle(axis, angle) * Rotation);
        }

        public override void Draw(Effect effect)
        {
            // In XNA's row-vector order the model is scaled first, then rotated, then moved, so
            // the 140 scale does not stretch the translation.
            m_WorldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);
            var wvp = m_WorldMatrix* m_Manager.Cam.View * m_Manager.Cam.Projection;

            // Each parameter is looked up by name, so the effect must declare every one of these
            // names.
            effect.Parameters["world"].SetValue(m_WorldMatrix);
            effect.Parameters["wvp"].SetValue(wvp);
            effect.Parameters["time"].SetValue(time);
            effect.Parameters["LightDirection"].SetValue(new Vector3(m_Manager.LightPosition.X, m_Manager.LightPosition.Y, m_Manager.LightPosition.Z));
		    effect.Parameters["AmbientColor"].SetValue(AmbientColor.ToVector4());
            effect.Parameters["AmbientIntensity"].SetValue(AmbientIntensity);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["BumpMap"].SetValue(bumpMapTexture);
            effect.Parameters["CloudMap"].SetValue(cloudMapTexture);
            effect.Parameters["cloudSpeed"].SetValue(cloudSpeed);
            effect.Parameters["cloudHeight"].SetValue(cloudHeight);
            effect.Parameters["cloudShadowIntensity"].SetValue(cloudShadowIntensity);
            effect.Parameters["CameraPosition"].SetValue(m_Manager.Cam.Position);

            for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
            {
                for (int i = 0; i < m_Model.Meshes.Count; i++)
                {
                    var mesh = m_Model.Meshes[i];

                    // Every mesh part's effect is replaced with the shared effect on each draw, so
                    // the model's own effects are not used.
                    for (int m = 0; m < mesh.MeshParts.Count; m++)
                        mesh.MeshParts[m].Effect = effect;

                    mesh.Draw();
                }
            }

            //draw the atmosphere

            effect.Parameters["LightDirection"].SetValue(new Vector3(m_Manager.LightPosition.X, m_Manager.LightPosition.Y, m_Manager.LightPosition.Z));
            quadEffect.EnableDefaultLighting();

            // Depth testing is off so the atmosphere quad is never hidden by the planet it sits
            // around; it is blended by its alpha over the planet.
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            m_Manager.Graphics.BlendState = BlendState.NonPremultiplied;

            quadEffect.Texture = atmosphere;
            // An alpha of 0.2 scales the texture's own alpha, leaving the atmosphere mostly
            // see-through.
            quadEffect.Alpha = 0.2f;
            quadEffect.View = m_Manager.m_Engine.cam.View;
            quadEffect.Projection = m_Manager.m_Engine.cam.Projection;
            
            for (int j = 0; j < quadEffect.CurrentTechnique.Passes.Count; j++)
            {
                quadEffect.CurrentTechnique.Passes[j].Apply();
                m_Manager.m_Engine.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
            // Afterwards the states are set to fixed values, not to whatever was set before this
            // draw.
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            m_Manager.Graphics.BlendState = BlendState.Opaque;
            m_Manager.Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
