namespace GemChase
{
    /// <summary>
    /// A portal owns one reusable object, a gem or a pickup, created in the constructor. Spawn
    /// resets that same instance and adds it to the manager again. NextSpawnTime drops by 0.01 per
    /// millisecond, so one unit is 100 ms.
    /// </summary>
    public class SpawnPortal : GameObject
    {
        /// <summary>
        /// Gem types 1 to 6 map to indices 0 to 5 here, read as GemModels[type - 1].
        /// </summary>
        public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Model> GemModels
            = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Model>();
        public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Model> PickupModels
            = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Model>();
        public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D> PickupColormaps
            = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D>();
        public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D> PickupNormalmaps
            = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D>();

        /// <summary>
        /// The portal animation frame runs from 0 to 63 and advances 0.04 per millisecond, so one
        /// loop lasts about 1.6 s.
        /// </summary>
        private float AnimFrame;

        /// <summary>
        /// Texturemap.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Texture2D portaltexture;
        /// <summary>
        /// Quad used for rendering.
        /// </summary>
        private Quad portalquad;
        /// <summary>
        /// This vertex declaration is used to render the portal
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.VertexDeclaration quadVertexDecl;
        /// <summary>
        /// Portal effect
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.BasicEffect quadEffect;
        /// <summary>
        /// Texture to show over the object after portal spawned this
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Texture2D flashtexture;

        /// <summary>
        /// Type of the portal.
        /// </summary>
        public PortalType portalType;

        /// <summary>
        /// Object which is spawned by this portal
        /// </summary>
        public GameObject SpawnObject;

        /// <summary>
        /// This variable is used to avoid the shockwave effect during the
        /// first spawn
        /// </summary>
        private bool InitialSpawn;
        /// <summary>
        /// This variable stores the "lastcollected" state, so we can avoid
        /// spawning a new gem if the last was collected.
        /// </summary>
        public bool LastCollected;
        /// <summary>
        /// Indicates the time until the next object can spawn.
        /// </summary>
        private float NextSpawnTime;
        /// <summary>
        /// Indicates if the portal can spawn an object at the moment.
        /// </summary>
        public bool CanSpawn = true;

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="manager">Manager.</param>
        /// <param name="ptype">Type.</param>
        /// <param name="portaltex">Portal texture.</param>
        /// <param name="flashtex">Flash texture.</param>
        /// <param name="position">Position.</param>
        public SpawnPortal(GameObjectManager manager, PortalType ptype,
                    Microsoft.Xna.Framework.Graphics.Texture2D portaltex,
                    Microsoft.Xna.Framework.Graphics.Texture2D flashtex,
                    Microsoft.Xna.Framework.Vector3 position)
            : base(manager, position)
        {
            portalType = ptype;
            CollisionResponse = false;
            InitialSpawn = true;
            // The first delay is 5 to 19 units, which is 0.5 to 1.9 s.
            CanSpawn = true;
            // by default wait before spawning
            NextSpawnTime = 5 + m_Manager.random.Next(15);
            // move collisionrect to the portal position
            CompleteBoundingBox = new Microsoft.Xna.Framework.BoundingBox(
                Microsoft.Xna.Framework.Vector3.Left * 3 +
                Microsoft.Xna.Framework.Vector3.Down * 3,
                Microsoft.Xna.Framework.Vector3.Right * 3 +
                Microsoft.Xna.Framework.Vector3.Up * 3);
            // The box spans ±3 in X and Y with no depth in Z. It is built around the origin and
            // then moved onto the portal.
            CompleteBoundingBox.Min += Position;
            CompleteBoundingBox.Max += Position;
            // set portal texture
            portaltexture = portaltex;
            // set flash texture
            flashtexture = flashtex;
            // create the portal quad
            portalquad = new Quad(Microsoft.Xna.Framework.Vector3.Zero, 0,
                Microsoft.Xna.Framework.Vector3.Backward, Microsoft.Xna.Framework.Vector3.Up,
                2f, 2f, false);
            // set effect parameters
            quadEffect = new Microsoft.Xna.Framework.Graphics.BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            // The world matrix stays identity because Quad.Update writes vertices that are already
            // in world space at Position.
            quadEffect.World = Microsoft.Xna.Framework.Matrix.Identity;
            quadEffect.DiffuseColor = Microsoft.Xna.Framework.Color.White.ToVector3();
            quadEffect.TextureEnabled = true;
            // setup vertex decl for rendering
            quadVertexDecl = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture.VertexDeclaration;

            // setup gem models
            for (int i = 1; i < 7; ++i)
                GemModels.Add(m_Manager.m_Engine.m_Models["gem" + i.ToString()]);
            // setup pickup models
            PickupModels.Add(m_Manager.m_Engine.m_Models["bomb"]);
            PickupModels.Add(m_Manager.m_Engine.m_Models["tube"]);
            PickupModels.Add(m_Manager.m_Engine.m_Models["50"]);
            PickupModels.Add(m_Manager.m_Engine.m_Models["100"]);
            PickupModels.Add(m_Manager.m_Engine.m_Models["ufo"]);
            // setup pickup colormaps
            PickupColormaps.Add(m_Manager.m_Engine.m_ColorMaps["bomb"]);
            // Colormaps and normalmaps are added in the same order, so one index picks a matching
            // pair.
            PickupColormaps.Add(m_Manager.m_Engine.m_ColorMaps["firstaid"]);
            PickupColormaps.Add(m_Manager.m_Engine.m_ColorMaps["tube"]);
            PickupColormaps.Add(m_Manager.m_Engine.m_ColorMaps["ship"]);
            // setup pickup normalmaps
            PickupNormalmaps.Add(m_Manager.m_Engine.m_NormalMaps["bombnm"]);
            PickupNormalmaps.Add(m_Manager.m_Engine.m_NormalMaps["firstaidnm"]);
            PickupNormalmaps.Add(m_Manager.m_Engine.m_NormalMaps["tubenm"]);
            PickupNormalmaps.Add(m_Manager.m_Engine.m_NormalMaps["shipnm"]);
            // create gem and store it in the spawnobject, but don't add it to the manager
            if (portalType == PortalType.GemPortal)
            {
                // Next(6) gives 0 to 5, so the type is 1 to 6 and the model index is 0 to 5.
                int tmptype = m_Manager.random.Next(6) + 1;
                // The object is created but not added to the manager. It only becomes visible when
                // Spawn adds it.
                SpawnObject = m_Manager.m_Engine.CreateGem(this, tmptype, GemModels[tmptype - 1],
                    new Microsoft.Xna.Framework.Vector3(Position.X, Position.Y, Position.Z + 0.4f));
                (SpawnObject as Gem).Reset(tmptype, false);
            }
            // create pickup and store it in the spawnobject, but don't add it to the manager
            if (portalType == PortalType.ExtraPortal)
            {
                // The roll 0 to 99 maps to types 1 to 5. The cut points 15, 50, 75 and 95 give
                // 15%, 35%, 25%, 20% and 5%.
                int pickupType = m_Manager.random.Next(100);
                if (pickupType < 15)
                    pickupType = 1;
                else if (pickupType >= 15 && pickupType < 50)
                    pickupType = 2;
                else if (pickupType >= 50 && pickupType < 75)
                    pickupType = 3;
                else if (pickupType >= 75 && pickupType < 95)
                    pickupType = 4;
                else if (pickupType >= 95 && pickupType < 100)
                    pickupType = 5;
                SpawnObject = m_Manager.m_Engine.CreatePickup(this, pickupType,
                    new Microsoft.Xna.Framework.Vector3(Position.X, Position.Y, Position.Z + 0.4f));
            }
        }
        /// <summary>
        /// Enable object respawning.
        /// </summary>
        public void EnableRespawn()
        {
            // Gems wait 5 to 14 units (0.5 to 1.4 s). Pickups wait 25 to 49 units (2.5 to 4.9 s).
            CanSpawn = true;
            // respawn gems fast
            if (portalType == PortalType.GemPortal)
                NextSpawnTime = 5 + m_Manager.random.Next(10);
            // respawn pickups slower
            if (portalType == PortalType.ExtraPortal)
                NextSpawnTime = 25 + m_Manager.random.Next(25);
        }
        /// <summary>
        /// Spawn.
        /// </summary>
        public void Spawn()
        {
            // don't spawn the object if the last gem is collected, as we want to stay at this
            // level
            // don't spawn it either if the level is completed
            // don't spawn an object if the gameover animation is running
            if (LastCollected || m_Manager.m_Engine.LevelCompleteTimer > 0f ||
                m_Manager.m_Engine.GoTimer > 0)
            {
                // set long spawn times, so the object doesn't pop up once the level reloads..
                if (portalType == PortalType.GemPortal)
                    NextSpawnTime = 25f + m_Manager.random.Next(100) / 10f;
                else
                    NextSpawnTime = 125f + m_Manager.random.Next(100);
            }
            else
            {
                // stop spawning gems on respective portal(s) if the number of gems on screen
                // is greater or equal than the number to spawn
                if (portalType == PortalType.GemPortal)
                {
                    // count gems
                    int gemcount = 0;
                    // This counts every Gem in the manager from all portals, including a master
                    // gem.
                    for (int i = 0; i < m_Manager.GameObjects.Count; ++i)
                        if (m_Manager.GameObjects[i] is Gem)
                            ++gemcount;
                    // return if enough gems are on this screen
                    if (gemcount >= m_Manager.m_Engine.GemsSpawned)
                    {
                        // reenable waiting, but don't spawn this level
                        EnableRespawn();
                        // CanSpawn stays true and no effects play. The portal simply starts
                        // waiting again on a fresh delay.
                        return;
                    }

                    // reset spawned gem and spawn it, normal levels have just random gems
                    if (m_Manager.m_Engine.ActLevel < 21)
                    {
                        // Levels below 21 never get the timed master gem.
                        int tmptype = m_Manager.m_Engine.GetNextGemType();
                        (SpawnObject as Gem).Reset(tmptype, false);
                        m_Manager.GameObjects.Add(SpawnObject);
                    }
                    // master gem levels have random gems, but one timed master gem
                    // once the countdown drops low enough
                    else
                    {
                        // MasterGemSpawned is held by the engine, so only the first portal to
                        // spawn after the countdown drops below 410 gets the master gem.
                        if (!m_Manager.m_Engine.MasterGemSpawned)
                        {
                            if (m_Manager.m_Engine.TimeCountdown < 410f)
                            {
                                // spawn timed master gem
                                (SpawnObject as Gem).Reset(3, true);
                                // A master gem is always type 3 with the timed flag set.
                                m_Manager.GameObjects.Add(SpawnObject);
                                m_Manager.m_Engine.MasterGemSpawned = true;
                            }
                            else
                            {
                                int tmptype = m_Manager.m_Engine.GetNextGemType();
                                (SpawnObject as Gem).Reset(tmptype, false);
                                m_Manager.GameObjects.Add(SpawnObject);
                            }
                        }
                        // master gem already spawned, no timed gem here
                        else
                        {
                            int tmptype = m_Manager.m_Engine.GetNextGemType();
                            (SpawnObject as Gem).Reset(tmptype, false);
                            m_Manager.GameObjects.Add(SpawnObject);
                        }
                    }

                    // don't spawn gems until the current one is collected
                    CanSpawn = false;
                }
                // just start waiting for pickups to reappear,
                // when the pickup reappears reset it, so it doesn't kill the player
                // when it matches the old but non existing pickup
                if (portalType == PortalType.ExtraPortal)
                {
                    // 10%, 10%, 45%, 30%, 5% for the pickup types, hardcoded
                    int pickupType = m_Manager.random.Next(100);
                    // The values 0 to 4 are cast straight to PickupType, so the enum order must
                    // follow this table.
                    if (pickupType < 10)
                        pickupType = 0;
                    else if (pickupType >= 10 && pickupType < 20)
                        pickupType = 1;
                    else if (pickupType >= 20 && pickupType < 65)
                        pickupType = 2;
                    else if (pickupType >= 65 && pickupType < 95)
                        pickupType = 3;
                    else if (pickupType >= 95 && pickupType < 100)
                        pickupType = 4;
                    (SpawnObject as Pickup).Reset((PickupType)pickupType);
                    // The same instance is added again. CanSpawn is cleared next, so Update cannot
                    // add it a second time until EnableRespawn runs.
                    m_Manager.GameObjects.Add(SpawnObject);
                    // don't spawn anything until the current one is collected
                    CanSpawn = false;
                }
                // play sound and animate portal, but only after the first spawn
                if (!InitialSpawn)
                {
                    // While InitialSpawn is set, the shock effect and sound are skipped. That one
                    // call then clears the flag.
                    m_Manager.m_Engine.StartShockEffect(Position, 0.2f, 0.002f);
                    m_Manager.m_Engine.PlaySound(10, 1);
                }
                else
                    InitialSpawn = false;
                // display flash
                m_Manager.m_Engine.Particles.AddAnimParticle(7,
                    new Microsoft.Xna.Framework.Vector3(Position.X, Position.Y, Position.Z + 0.5f),
                    40, 0, 2);
            }
        }
        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state</param>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // At 16 ms a frame this adds 0.64. Once it passes 63 it goes back to 0, so frame 64 is
            // never used.
            AnimFrame += 0.04f * gameTime.ElapsedGameTime.Milliseconds;
            if (AnimFrame > 63)
                AnimFrame = 0;
            // The quad faces the direction to the camera every frame. It is updated at 5 by 5, not
            // the 2 by 2 it was built with.
            portalquad.Update(Position, (int)(AnimFrame), Microsoft.Xna.Framework.Vector3.Normalize(
                m_Manager.m_Engine.cam.Position - Position),
                Microsoft.Xna.Framework.Vector3.Up, 5, 5, false);

            // count down and check for timeout
            if (CanSpawn && NextSpawnTime > 0)
            {
                // Blocked spawns wait 25 to 34.9 units for gems (2.5 to 3.5 s) or 125 to 224 units
                // for pickups (12.5 to 22.4 s). Counting stops while CanSpawn is false.
                NextSpawnTime -= 0.01f * gameTime.ElapsedGameTime.Milliseconds;
                // spawn gem if timeup and there's no gem in this pod
                if (NextSpawnTime <= 0)
                    Spawn();
            }
        }
        /// <summary>
        /// Draw.
        /// </summary>
        /// <param name="effect">Effect.</param>
        public override void Draw(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            /// Render the portal as quad, must be done after updating the quads
            m_Manager.m_Engine.GraphicsDevice.RasterizerState = Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone;
            // Culling is off so the quad shows from both sides. Alpha blending uses the
            // transparency of the portal texture.
            m_Manager.m_Engine.GraphicsDevice.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied;
            quadEffect.View = m_Manager.m_Engine.cam.View;
            quadEffect.Projection = m_Manager.m_Engine.cam.Projection;
            quadEffect.EnableDefaultLighting();
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.Default;

            quadEffect.Texture = portaltexture;
            // don't disable the depthbuffer, as we might render the portal over the
            // player and the timer/text
            quadEffect.Alpha = 1f;
            for (int i = 0; i < quadEffect.CurrentTechnique.Passes.Count; ++i)
            {
                quadEffect.CurrentTechnique.Passes[i].Apply();
                // Four vertices and two triangles make up the quad.
                m_Manager.m_Engine.GraphicsDevice.DrawUserIndexedPrimitives<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture>
                    (Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                    portalquad.Vertices, 0, 4,
                    portalquad.Indexes, 0, 2);
            }
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.Default;
        }

        /// <summary>
        /// The portal is left out of the depth pass, so it casts no shadow.
        /// </summary>
        public override void DrawDepth(Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            // don't draw this, it messes up the shadow
        }
    }
}
