namespace GemChase
{
    /// <summary>
    /// A lever placed in the level. Activating it opens every Gate and wakes every StationTurret
    /// whose TriggerID matches, keeps the handle down for 2000 ms, then lets it swing back.
    /// </summary>
    public class Trigger : GameObject
    {
        /// <summary>
        /// Normalmap.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Texture2D m_NormalMap;
        /// <summary>
        /// Collisionrect of the trigger.
        /// </summary>
        public Microsoft.Xna.Framework.BoundingBox TriggerRect;
        /// <summary>
        /// Rotation of the trigger around the z-axis.
        /// </summary>
        float ZRotation;
        /// <summary>
        /// Rotation of the trigger handle.
        /// </summary>
        float TriggerRotation;
        /// <summary>
        /// Indicates if the trigger is triggered currently.
        /// </summary>
        bool Triggered;
        /// <summary>
        /// Timer to keep the trigger active.
        /// </summary>
        int TriggeredTimer;
        /// <summary>
        /// This triggers links gates/turrets with the same ID to it.
        /// </summary>
        int TriggerID;
        /// <summary>
        /// Position of the collisionrect.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 ColRectPos = Microsoft.Xna.Framework.Vector2.Zero;

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="manager">Manager.</param>
        /// <param name="model">Model.</param>
        /// <param name="colormap">Colormap.</param>
        /// <param name="normalmap">Bumpmap.</param>
        /// <param name="position">Position.</param>
        /// <param name="zrotation">Rotation around the z axis.</param>
        /// <param name="triggerID">Trigger identificator.</param>
        public Trigger(GameObjectManager manager, Microsoft.Xna.Framework.Graphics.Model model, Microsoft.Xna.Framework.Graphics.Texture2D colormap, Microsoft.Xna.Framework.Graphics.Texture2D normalmap, Microsoft.Xna.Framework.Vector3 position, float zrotation, int triggerID)
            : base(manager, model, colormap, position)
        {
            TriggerID = triggerID;
            ZRotation = zrotation;
            // The handle starts at 2.1 rad. Triggered is false, so Update eases it towards 0
            // straight after construction.
            TriggerRotation = 2.1f;
            Triggered = false;
            m_NormalMap = normalmap;
            TriggerRect = new Microsoft.Xna.Framework.BoundingBox();
            // The collision box is placed here from ZRotation plus the starting handle angle of
            // 2.1 rad, and follows the handle in Update.
            UpdateTriggerRect();
        }
        /// <summary>
        /// Update the collisionrect of the trigger.
        /// </summary>
        private void UpdateTriggerRect()
        {
            // create a collision rect that is always on top of the trigger handle
            Microsoft.Xna.Framework.Vector3 colpos = Microsoft.Xna.Framework.Vector3.Zero;
            colpos.Z = Position.Z;
            // The box sits 0.9 units from Position along the handle angle. With ZRotation 0 and a
            // handle angle of 2.1, cos is about -0.505 and sin about 0.863, so the offset is X
            // -0.45, Y +0.78.
            colpos.X = Position.X + (float)System.Math.Cos(ZRotation + TriggerRotation) * 0.9f;
            colpos.Y = Position.Y + (float)System.Math.Sin(ZRotation + TriggerRotation) * 0.9f;
            // The half extents give a box 0.2 by 0.2 wide and 1 unit tall, centred on the handle.
            TriggerRect = new Microsoft.Xna.Framework.BoundingBox(colpos - new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.5f), colpos + new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.5f));
        }
        /// <summary>
        /// Trigger.
        /// </summary>
        public void Activate()
        {
            // if we're already active return
            if (Triggered) return;

            // The flag is set before anything is notified. Further Activate calls return early
            // until the timer clears it, so gates, turrets and the sound fire once per activation.
            Triggered = true;
            // find linked gates and turrets and trigger them when found
            for (int i = 0; i < m_Manager.GameObjects.Count; ++i)
            {
                // Several gates and turrets may share one TriggerID and all of them react. If none
                // match, the trigger still animates and plays its sound.
                if (m_Manager.GameObjects[i] is Gate &&
                        (m_Manager.GameObjects[i] as Gate).TriggerID == TriggerID)
                    (m_Manager.GameObjects[i] as Gate).OpenGate();
                if (m_Manager.GameObjects[i] is StationTurret &&
                        (m_Manager.GameObjects[i] as StationTurret).TriggerID == TriggerID)
                    (m_Manager.GameObjects[i] as StationTurret).Activate();
            }
            // play sound
            if (Microsoft.Xna.Framework.Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                m_Manager.m_Engine.PlaySound(21, 1f);
            // keep the trigger active for a specific time
            TriggeredTimer = 2000;
        }
        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state</param>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Milliseconds is only the millisecond part (0 to 999) of the frame time, so a frame
            // longer than a second loses its whole seconds. At 16 ms the handle lerp amount is
            // 0.16 per frame.
            int elapsed = gameTime.ElapsedGameTime.Milliseconds;

            // if we're activated countdown the timer
            if (TriggeredTimer > 0)
            {
                // The 2000 ms runs down in real frame time, roughly 125 frames at 16 ms. Triggered
                // is only cleared when the timer reaches zero.
                TriggeredTimer -= elapsed;
                if (TriggeredTimer <= 0)
                    Triggered = false;
            }
            // rotate the trigger handle towards the target once
            // we're triggered, back to default when not
            if (Triggered)
                TriggerRotation = Microsoft.Xna.Framework.MathHelper.Lerp(TriggerRotation, -1f, 0.01f * elapsed);
            else
                TriggerRotation = Microsoft.Xna.Framework.MathHelper.Lerp(TriggerRotation, 0f, 0.01f * elapsed);
            UpdateTriggerRect();
        }
        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="effect">Effect.</param>
        public override void Draw(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // Rotation is applied before translation so the handle turns about its own origin and
            // is then moved to Position.
            m_WorldMatrix = Microsoft.Xna.Framework.Matrix.CreateRotationZ(ZRotation + TriggerRotation) * Microsoft.Xna.Framework.Matrix.CreateTranslation(Position);
            // XNA uses row vectors, so the order is world, then view, then projection.
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix
                    * m_Manager.Cam.View
                    * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                for (int j = 0; j < m_Model.Meshes.Count; ++j)
                {
                    // pass the VB and IB once, then render
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; ++k)
                    {
                        // The vertex source and index buffer are set again for every mesh part,
                        // because each part may use its own stream offset and stride.
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(
                            Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                            m_Model.Meshes[j].MeshParts[k].VertexOffset,
                            0,
                            m_Model.Meshes[j].MeshParts[k].NumVertices,
                            m_Model.Meshes[j].MeshParts[k].StartIndex,
                            m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }
            }
        }
    }
}
