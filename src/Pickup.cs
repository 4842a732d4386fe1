/*
 * A spinning collectible that grows in, waits to be taken, and then shrinks away. Its SpawnPortal
 * owner supplies the model and texture arrays read in Reset, and the pickup signals it through
 * EnableRespawn when it leaves, so Reset can recycle one Pickup as another type. TakeIt applies
 * the type's effect to the player or to nearby objects and then starts the despawn. Update eases
 * the scale toward MaxScale, times the pickup out after 15 seconds, and clears IsActive once the
 * shrink is nearly done. Draw renders the model mesh part by mesh part with the current scale and
 * spin.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion


namespace GemChase
{
    public class Pickup : GameObject
    {
        /// <summary>
        /// Chosen in Reset; it decides both the assets used and what TakeIt does.
        /// </summary>
        private PickupType pickupType;
        /// <summary>
        /// The reach reported through PickUpDistance: 0.6 for every listed type while live, and 0
        /// once DeSpawn runs.
        /// </summary>
        private float pickupDistance;
        private Texture2D m_NormalMap;

        /// <summary>
        /// Supplies the asset arrays and receives the respawn signal; it must be set before the
        /// constructor calls Reset.
        /// </summary>
        private SpawnPortal Owner;
        /// <summary>
        /// Milliseconds since the last Reset, compared against 15000 in Update.
        /// </summary>
        private int TimeAlive;

        /// <summary>
        /// Stays true through the shrink after DeSpawn; Update clears it only when the scale has
        /// almost reached zero.
        /// </summary>
        private bool isactive;
        public bool IsActive
        {
            get { return isactive; }
        }

        /// <summary>
        /// The target scale that Update eases toward; zero marks a pickup that is despawning.
        /// </summary>
        private float MaxScale;
        private float Scale;

        public PickupType PickUpType
        {
            get { return pickupType; }
        }

        public float PickUpDistance
        {
            get { return pickupDistance; }
        }

        private Vector3 Rotation = new Vector3();

        /// <summary>
        /// The random Y angle lies in [0, 7) radians, just over a full turn. The world matrix built
        /// here has no scale; Draw rebuilds it every frame with Scale.
        /// </summary>
        public Pickup(GameObjectManager manager, SpawnPortal owner, PickupType pickuptype, Model model, Texture2D colormap, Texture2D normalmap, Vector3 position)
            : base(manager, model, colormap, position)
        {
            CollisionResponse = false;
            m_NormalMap= normalmap;
            Owner = owner;

            Rotation.X = 0.0f;
            Rotation.Y = (float)m_Manager.random.NextDouble() * 7.0f;
            Rotation.Z = 0.0f;

            m_WorldMatrix = Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);
           
            Reset(pickuptype);
        }

        /// <summary>
        /// Called when a player takes the pickup
        /// </summary>
        public void TakeIt()
        {
            if (!isactive)
                return;

            // A zero MaxScale means DeSpawn already ran, so a second take during the shrink does
            // nothing and cannot pay out twice.
            if (MaxScale == 0.0f)
                return;

            switch (pickupType)
            {

                case PickupType.ptBomb:
                    m_Manager.m_Engine.Particles.AddAnimParticle(8, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 30, 35.0f);
                    m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.6f, (float)m_Manager.random.NextDouble() * MathHelper.TwoPi, 0, 100, 30, 35.0f);
                    m_Manager.m_Engine.Particles.AddAnimParticle(2, Position + Vector3.Backward * 0.7f, (float)m_Manager.random.NextDouble() * MathHelper.TwoPi, 0, 100, 30, 35.0f);
                    m_Manager.m_Engine.StartShockEffect(this.Position, 1.0f, 0.002f);

                    float distance;
                    // Every Fighter, Mine, Asteroid or Meteor closer than 15 units loses 200 life;
                    // the blast hits all of them, not just the nearest.
                    for (int i = m_Manager.GameObjects.Count - 1; i >= 0; i--)
                    {
                        if (m_Manager.GameObjects[i] is Fighter || m_Manager.GameObjects[i] is Mine || m_Manager.GameObjects[i] is Asteroid || m_Manager.GameObjects[i] is Meteor)
                        {
                            Vector3.Distance(ref Position, ref m_Manager.GameObjects[i].Position, out distance);
                            if (distance < 15.0f)
                                m_Manager.GameObjects[i].DrainLife(200.0f);
                        }
                    }
                    break;

                case PickupType.pt100pts:
                    m_Manager.m_Engine.AddScoreParticleEmitter(Position, 100);
                    m_Manager.m_Engine.Particles.AddAnimParticle(4, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 7.0f);
                    break;
                case PickupType.pt50Pts:
                    m_Manager.m_Engine.AddScoreParticleEmitter(Position, 50);                    
                    m_Manager.m_Engine.Particles.AddAnimParticle(4, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 7.0f);
                    break;
                case PickupType.ptHealth:
                    m_Manager.m_Engine.player.AddHealth(25);
                    m_Manager.m_Engine.Particles.AddAnimParticle(5, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 7.0f);
                    break;
                case PickupType.ptXtrLife:
                    m_Manager.m_Engine.Particles.AddAnimParticle(6, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 7.0f);
                    // Lives only rise while below 4, so the count tops out at 4; the particle
                    // plays either way.
                    if (m_Manager.m_Engine.player.Lives < 4)
                        m_Manager.m_Engine.player.Lives++;
                    break;
            }
            // Every listed type ends here; an unlisted type has no effect but still despawns.
            DeSpawn();
        }

        public void Reset(PickupType pickuptype)
        {
            // Reset works on a pickup that is shrinking or already inactive; it restarts the timer
            // and reactivates it.
            TimeAlive = 0;
            // Each spawn grows in from nothing.
            Scale = 0;
            pickupType = pickuptype;
            
            // Model and textures are indexed into the owner's arrays, which must hold models 0 to
            // 4, colormaps 0 to 3 and normalmaps 0 to 3. An unlisted type keeps the previous
            // assets and scale.
            switch (pickupType)
            {
                case PickupType.ptBomb:
                    pickupDistance = 0.6f;
                    MaxScale = 1f;
                    m_Model = Owner.PickupModels[0];
                    m_ColorMap = Owner.PickupColormaps[0];
                    m_NormalMap = Owner.PickupNormalmaps[0];
                    break;
                case PickupType.ptHealth:
                    pickupDistance = 0.6f;
                    MaxScale = 1f;
                    m_Model = Owner.PickupModels[1];
                    m_ColorMap = Owner.PickupColormaps[1];
                    m_NormalMap = Owner.PickupNormalmaps[1];
                    break;
                case PickupType.pt50Pts:
                    pickupDistance = 0.6f;
                    MaxScale = 1f;
                    m_Model = Owner.PickupModels[2];
                    m_ColorMap = Owner.PickupColormaps[2];
                    m_NormalMap = Owner.PickupNormalmaps[2];
                    break;
                case PickupType.pt100pts:
                    pickupDistance = 0.6f;
                    MaxScale = 1f;
                    m_Model = Owner.PickupModels[3];
                    // This type has its own model but reuses the 50-point color and normal maps at
                    // index 2.
                    m_ColorMap = Owner.PickupColormaps[2];
                    m_NormalMap = Owner.PickupNormalmaps[2];
                    break;
                case PickupType.ptXtrLife:
                    pickupDistance = 0.6f;
                    // The extra life grows only to half size.
                    MaxScale = 0.5f;
                    m_Model = Owner.PickupModels[4];
                    m_ColorMap = Owner.PickupColormaps[3];
                    m_NormalMap = Owner.PickupNormalmaps[3];
                    break;
            }
            isactive = true;
        }


        /// <summary>
        /// The pickup shrinks away in Update, which turns it off; it can't be taken meanwhile.
        /// </summary>
        private void DeSpawn()
        {
            // PickUpDistance drops to 0 at once, even though the model stays visible while it
            // shrinks.
            pickupDistance = 0;
            MaxScale = 0.0f;
            // The owner is signalled once per despawn, because TakeIt exits early and the timeout
            // requires MaxScale above zero, and both are blocked after this runs.
            Owner.EnableRespawn();
        }

        public override void Update(GameTime gameTime)
        {
            if (!isactive)
                return;

            // Eases toward MaxScale by a fraction scaled with frame time. With a 16 ms frame the
            // factor is 0.16, so growing from 0 toward 1 gives 0.16, then 0.2944, and so on.
            Scale = MathHelper.Lerp(Scale, MaxScale, 0.01f * gameTime.ElapsedGameTime.Milliseconds);

            // Only a despawning pickup switches off, and only once it has shrunk below 0.01.
            if (Scale < 0.01f && MaxScale == 0.0f)
                isactive = false;

            TimeAlive += gameTime.ElapsedGameTime.Milliseconds;

            // After 15 seconds uncollected, the pickup vanishes on its own with a puff. The
            // MaxScale check keeps this from firing again on every later frame of the shrink.
            if (TimeAlive > 15000 && MaxScale > 0)
            {
                m_Manager.m_Engine.Particles.AddAnimParticle(7, new Vector3(Position.X, Position.Y, Position.Z + 0.5f), 40, 0, 2.0f);
                DeSpawn();
            }

            // Spins about 0.8 radians per second around Y.
            Rotation.Y += 0.0008f * gameTime.ElapsedGameTime.Milliseconds;
        }

        public override void Draw(Effect effect)
        {
            if (!isactive)
                return;

            // Scale is applied first, so the model shrinks about its own origin before the
            // rotations and the move to Position.
            m_WorldMatrix = Matrix.CreateScale(Scale) * Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z) * Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue((m_WorldMatrix) * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            // Draws each mesh part's buffers directly with the shared effect, not with the model's
            // own effects, so every pass uses the parameters set above.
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
