/*
 * Draws a slowly spinning background model using its own BasicEffects instead of the effect passed
 * to Draw. Update turns it 0.000002 radians per ms on each axis, which is about 0.002 radians per
 * second.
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
    public class Universe : GameObject
    {
        private Vector3 rotation;
        private BasicEffect basicEffect;

        public Universe(GameObjectManager manager, Model model, Texture2D colormap, Vector3 position) : base(manager, model, colormap, position)
        {
            this.HasNormalMap = false;
            this.CollisionResponse = false;
            basicEffect = new BasicEffect(manager.Graphics);
            basicEffect.TextureEnabled = true;
        }

        public override void Update(GameTime gameTime)
        {
            float rotationStep = 0.000002f * gameTime.ElapsedGameTime.Milliseconds;
            this.rotation += (Vector3.One * rotationStep);
        }

        public override void Draw(Effect Myeffect)
        {
            // Culling is switched off so that faces seen from inside the model are drawn, then set
            // back to counter-clockwise culling for the rest of the scene.
            m_Manager.Graphics.RasterizerState = RasterizerState.CullNone;
            foreach (ModelMesh mesh in m_Model.Meshes)
            {
                // Each mesh effect is cast to BasicEffect, so the model must be built with
                // BasicEffect materials.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.View = m_Manager.m_Engine.cam.View;
                    effect.Projection = m_Manager.m_Engine.cam.Projection;
                    effect.Texture = this.m_ColorMap;
                    // The mesh's bone transform is applied first, then the X, Y and Z spins, then
                    // the move to Position.
                    effect.World = m_Bones[mesh.ParentBone.Index] * Matrix.CreateRotationX(this.rotation.X) * Matrix.CreateRotationY(this.rotation.Y) * Matrix.CreateRotationZ(this.rotation.Z) * Matrix.CreateTranslation(this.Position);
                }
                mesh.Draw();
            }
            m_Manager.Graphics.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
