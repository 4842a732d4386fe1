/*
 * Keeps the game objects of a level and decides each frame which of them are updated, drawn,
 * discarded or returned to reuse pools. The constructor loads the debris models, starts three
 * particle systems and pre-builds pooled debris, fighters, meteors or asteroids. The Create
 * methods take the first pooled item, respawn it and move it into GameObjects. Update sets the
 * shared shader lighting, advances particles and objects, removes or retires dead ones and
 * rebuilds ActiveGameObjects from frustum tests. Draw and DrawDepth render only ActiveGameObjects,
 * and DrawEffects covers particles, portals and per-object effects, so Update must run before them
 * each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public class GameObjectManager
    {
        public GraphicsDevice Graphics;
        private Effect m_SimpleEffect;
        private Effect m_NormalMapEffect;
        private Effect m_PlanetEffect;

        /// <summary>
        /// Supplies content, model and texture dictionaries, the camera and the game-state flags
        /// (GoTimer, bBonusLevel, GameIsLevelComplete, GameIsGameOver) read by the constructor and
        /// Update.
        /// </summary>
        public GemChaseGame m_Engine;
        public Camera Cam;

        internal SmokePlumeParticleSystem SmokeParticles;
        internal ShipSmokeParticleSystem ShipSmokeParticles;
        internal FireParticleSystem MeteorParticles;

        /// <summary>
        /// Spawn portals are kept out of GameObjects, so they are never retired or culled in
        /// Update. They are updated after the main loop and always depth-drawn, but DrawEffects
        /// draws them only when they touch the view frustum.
        /// </summary>
        public List<GameObject> SpawnPortals = new List<GameObject>();
        /// <summary>
        /// Master list of live objects. Update walks it from back to front and removes dead entries
        /// from it.
        /// </summary>
        public List<GameObject> GameObjects = new List<GameObject>();
        /// <summary>
        /// Rebuilt by every full Update and read by Draw and DrawDepth. When Update returns early
        /// on level complete or game over, the list is not cleared, so the last visible set keeps
        /// being drawn.
        /// </summary>
        public List<GameObject> ActiveGameObjects = new List<GameObject>();
        /// <summary>
        /// The Retired lists are reuse pools: the Create methods take element 0 and Update appends
        /// dead objects back. The two debris pools are typed as GameObject, so their Create methods
        /// cast the entry.
        /// </summary>
        public List<GameObject> RetiredDebris = new List<GameObject>();
        public List<GameObject> RetiredFighterDebris = new List<GameObject>();
        public List<Meteor> RetiredMeteors = new List<Meteor>();
        public List<Asteroid> RetiredAsteroids = new List<Asteroid>();
        public List<Fighter> RetiredFighters = new List<Fighter>();

        /// <summary>
        /// The order of the two adds in the constructor fixes the indexes: 0 is the wing model and
        /// 1 the corpse model. CreateFighterDebris uses its kind argument as the index.
        /// </summary>
        List<Model> DebrisModels = new List<Model>();

        public Random random = new Random();
        /// <summary>
        /// The fixed direction goes to the simple effect. LightPosition is overwritten from the
        /// camera in every Update and passed to the normal-map effect.
        /// </summary>
        public Vector4 vLightDirection = new Vector4(0, 0, -1, 1);
        public Vector4 LightPosition = new Vector4(-5250, 50, -50, 1);

        private SpriteBatch spriteBatch;

        public GameObjectManager(GemChaseGame gameengine, GraphicsDevice graphics, SpriteBatch spritebatch, Effect simpleeffect, Effect normalmapeffect, Effect planeteffect)
        {
            m_Engine = gameengine;
            spriteBatch = spritebatch;

            DebrisModels.Add(m_Engine.Content.Load<Model>("Models/Enemys/FighterWing"));
            DebrisModels.Add(m_Engine.Content.Load<Model>("Models/Enemys/fightercorpse"));
            
            // Get the camera from the game
            Cam = m_Engine.cam;
            Graphics = graphics;

            // Setup the effects
            m_SimpleEffect = simpleeffect;
            m_NormalMapEffect = normalmapeffect;
            m_PlanetEffect = planeteffect;

            // Each particle system is initialized before its content is loaded. Update advances
            // the systems and DrawEffects draws them.
            SmokeParticles = new SmokePlumeParticleSystem(m_Engine, m_Engine.Content);
            SmokeParticles.Initialize();
            SmokeParticles.LoadContent();

            MeteorParticles = new FireParticleSystem(m_Engine, m_Engine.Content);
            MeteorParticles.Initialize();
            MeteorParticles.LoadContent();


            ShipSmokeParticles = new ShipSmokeParticleSystem(m_Engine, m_Engine.Content);
            ShipSmokeParticles.Initialize();
            ShipSmokeParticles.LoadContent();



            // Next(3) yields 0 to 2, so each pooled piece gets a random model from debris1,
            // debris2 or debris3.
            for (int i = 0; i < 20; i++)
            {
                RetiredDebris.Add(
                    new StationDebris(this, m_Engine.m_Models["debris" + (random.Next(3) + 1).ToString()],
                                       m_Engine.m_ColorMaps["stationtile"],
                                       m_Engine.m_NormalMaps["stationtilenm"],
                                       Vector3.Zero, Vector3.Zero));
            }

            // Only non-bonus levels fill the fighter, fighter-debris and meteor pools, and only
            // bonus levels fill the asteroid pool. On a bonus level CreateFighter therefore
            // returns null and CreateMeteor does nothing while those pools are empty.
            if (!m_Engine.bBonusLevel)
            {
                for (int i = 0; i < 6; i++)
                {
                    RetiredFighterDebris.Add(
                       new FighterDebris(this, m_Engine.m_Models["fighterwing"],
                                          m_Engine.m_ColorMaps["fightertex"],
                                          m_Engine.m_NormalMaps["fightertexnm"],
                                          Vector3.Zero, Vector3.Zero));
                }

                for (int i = 0; i < 10; i++)
                {
                    RetiredFighters.Add(new Fighter(this, m_Engine.m_Models["fightercorpse"],
                                                          m_Engine.m_Models["fighterwings"],
                                                          m_Engine.m_ColorMaps["fightertex"],
                                                          m_Engine.m_NormalMaps["fightertexnm"],
                                                          Vector3.Zero, Vector3.Zero));
                }

                for (int i = 0; i < 20; i++)
                {
                    RetiredMeteors.Add(new Meteor(this, m_Engine.m_Models["meteor"],
                                                         m_Engine.m_ColorMaps["meteor"],
                                                         m_Engine.m_NormalMaps["meteornm"],
                                                         Vector3.Zero, Vector3.Zero));
                }
            }
            else
            {
                for (int i = 0; i < 50; i++)
                {
                    RetiredAsteroids.Add(new Asteroid(this, m_Engine.m_Models["asteroid" + (random.Next(3) + 1).ToString()],
                                           m_Engine.m_ColorMaps["asteroidtex"],
                                           m_Engine.m_NormalMaps["asteroidtexnm"],
                                           Vector3.Zero, Vector3.Zero));
                }
            }
        }

        /// <summary>
        /// Drops the particle systems, so Update and DrawEffects must not be called on this manager
        /// afterwards.
        /// </summary>
        public void UnloadContent()
        {
            SpawnPortals.Clear();
            GameObjects.Clear();
            ActiveGameObjects.Clear();
            RetiredDebris.Clear();
            RetiredFighterDebris.Clear();
            RetiredMeteors.Clear();
            RetiredFighters.Clear();
            DebrisModels.Clear();
            SmokeParticles = null;
            ShipSmokeParticles = null;
            MeteorParticles = null;
        }

        /// <summary>
        /// Reuses pooled debris only, so when all 20 pieces are in play no new debris appears. Each
        /// velocity component is (-0.1 + NextDouble/5)/15, which lies in about ±0.0067. For
        /// example, NextDouble 0.75 gives (0.15 - 0.1)/15 ≈ 0.0033.
        /// </summary>
        public void CreateStationDebris(Vector3 position)
        {
            if (RetiredDebris.Count == 0) return;
            
            (RetiredDebris[0] as StationDebris).ReSpawn(position,
                                                      new Vector3(-.1f + (float)random.NextDouble() / 5.0f,
                                                                  -.1f + (float)random.NextDouble() / 5.0f,
                                                                  -.1f + (float)random.NextDouble() / 5.0f)
                                                      / 15.0f);
            // The item at index 0 is added before it is removed, because both lines refer to the
            // same index.
            this.GameObjects.Add(RetiredDebris[0]);
            RetiredDebris.RemoveAt(0);
        }

        /// <summary>
        /// The pooled branch uses kind directly as an index into DebrisModels, so only 0 and 1 are
        /// valid there.
        /// </summary>
        public void CreateFighterDebris(Vector3 position, int kind)
        {
            // With an empty pool a new piece is built and added. When it dies, Update puts it into
            // RetiredFighterDebris, so this pool can grow beyond the six pre-built pieces.
            if (RetiredFighterDebris.Count == 0)
            {
                 float speed= (float)random.NextDouble() / 6f;

                 Vector3 t = new Vector3((-100 + random.Next(200)), (-100 + random.Next(200)), (random.Next(100)));

                 t.Normalize();

                // In this branch 0 picks the wing model and any other value picks the corpse
                // model.
                if (kind == 0)
                {
                    this.AddObject(new FighterDebris(this, DebrisModels[0],
                                                   m_Engine.m_ColorMaps["fightertex"],
                                                   m_Engine.m_NormalMaps["fightertexnm"],
                                                   position,
                                                   new Vector3(-.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f)
                                                                       / 15.0f));
                }
                else
                {
                    this.AddObject(new FighterDebris(this, DebrisModels[1],
                                                   m_Engine.m_ColorMaps["fightertex"],
                                                   m_Engine.m_NormalMaps["fightertexnm"],
                                                   position,
                                                   new Vector3(-.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f)
                                                                       / 15.0f));
                }
                return;
            }

            (RetiredFighterDebris[0] as FighterDebris).ReSpawn(position,
                                                               new Vector3(-.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f,
                                                               -.1f + (float)random.NextDouble() / 5.0f)
                                                               / 15.0f, DebrisModels[kind]);

            this.GameObjects.Add(RetiredFighterDebris[0]);
            RetiredFighterDebris.RemoveAt(0);
        }

        /// <summary>
        /// Uses the caller's velocity unchanged. When the pool is empty, nothing is spawned and
        /// nothing is reported.
        /// </summary>
        public void CreateMeteor(Vector3 position, Vector3 velocity)
        {
            if (RetiredMeteors.Count != 0)
            {
                RetiredMeteors[0].ReSpawn(position, velocity);
                this.GameObjects.Add(RetiredMeteors[0]);
                RetiredMeteors.RemoveAt(0);
            }
        }

        public void CreateAsteroid(Vector3 position, Vector3 velocity)
        {
            if (RetiredAsteroids.Count != 0)
            {
                RetiredAsteroids[0].ReSpawn(position, velocity);

                this.GameObjects.Add(RetiredAsteroids[0]);
                RetiredAsteroids.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns the respawned fighter, which is the element just appended to GameObjects. When
        /// the pool is empty it returns null, and callers must check for that.
        /// </summary>
        public GameObject CreateFighter(Mothership mothership, Vector3 position,
                                       Vector3 destination, float angle, float dist)
        {
            if (RetiredFighters.Count != 0)
            {
                RetiredFighters[0].ReSpawn(mothership, position,
                                           destination, angle, dist);
                   
                this.GameObjects.Add(RetiredFighters[0]);
                RetiredFighters.RemoveAt(0);

                return this.GameObjects[this.GameObjects.Count - 1];
            }
            return null;
        }

        // Updating GameObjects is a little bit different
        // From other components, since we also manage adding
        // And removing GameObjects
        
        public void Update(GameTime gameTime)
        {
            // w is 0, so the eye position is passed as a plain vector with no homogeneous weight.
            Vector4 eyepos = new Vector4(Cam.Position.X,
                                         Cam.Position.Y,
                                         Cam.Position.Z, 0);

            Vector4 diffuse = new Vector4(1, 1, 1, 1);
            Vector4 specular = new Vector4(0, 0, 0, 1);
            Vector4 ambient = new Vector4(.5f, .5f, .5f, 1);

            // While GoTimer is 0 the light's Z is forced positive. For example, a camera Z of -400
            // gives a light Z of 400, and otherwise it gives -400.
            if (this.m_Engine.GoTimer == 0)
            {
                LightPosition.X = m_Engine.cam.Position.X;
                LightPosition.Y = m_Engine.cam.Position.Y;
                LightPosition.Z = Math.Abs(m_Engine.cam.Position.Z);
            }
            else
            {
                LightPosition.X = m_Engine.cam.Position.X;
                LightPosition.Y = m_Engine.cam.Position.Y;
                LightPosition.Z = m_Engine.cam.Position.Z;
            }

            // Shader parameters are set before the early return, so the effects stay current on
            // level-complete and game-over frames as well.
            m_SimpleEffect.Parameters["vLightDirection"].SetValue(vLightDirection);
            m_SimpleEffect.Parameters["vecEye"].SetValue(eyepos);
            m_SimpleEffect.Parameters["vDiffuseColor"].SetValue(diffuse);
            m_SimpleEffect.Parameters["vSpecularColor"].SetValue(specular);
            m_SimpleEffect.Parameters["vAmbient"].SetValue(ambient);

            m_NormalMapEffect.Parameters["vecEye"].SetValue(eyepos);
            m_NormalMapEffect.Parameters["vecLightDir"].SetValue(LightPosition);
            m_NormalMapEffect.Parameters["vecLightDir"].SetValue(LightPosition);

            // From here on, particles and objects freeze once the level is complete or the game is
            // over.
            if (m_Engine.GameIsLevelComplete || m_Engine.GameIsGameOver) return;

            SmokeParticles.Update(gameTime);
            // The camera matrices are pushed after each Update so the particles draw with this
            // frame's view.
            SmokeParticles.SetCamera(m_Engine.cam.View, m_Engine.cam.Projection);

            MeteorParticles.Update(gameTime);
            MeteorParticles.SetCamera(m_Engine.cam.View, m_Engine.cam.Projection);

            ShipSmokeParticles.Update(gameTime);
            ShipSmokeParticles.SetCamera(m_Engine.cam.View, m_Engine.cam.Projection);

            this.ActiveGameObjects.Clear();

            bool CanContinue = false;

            // Walking backwards lets RemoveAt(i) shift only entries that were already visited.
            for (int i = GameObjects.Count - 1; i >= 0; i--)
            {
                // CanContinue records that index i was removed, so later checks do not read a
                // different object or run past the list's end.
                CanContinue = false;

                // A living tile is updated only while it asks for updates, and a dead tile is
                // always updated.
                if (GameObjects[i] is SimpleStationTile)
                {
                    if (GameObjects[i].IsAlive)
                    {
                        if ((GameObjects[i] as SimpleStationTile).NeedsUpdates)
                        {
                            GameObjects[i].Update(gameTime);
                        }
                    }
                    else
                    {
                        GameObjects[i].Update(gameTime);
                    }
                }
                else
                {
                    GameObjects[i].Update(gameTime);
                }

                // Gems, pickups and mines are discarded for good, while fighters, meteors and
                // asteroids go back to their pools. Gems and pickups are tested on IsActive, and
                // the rest on IsAlive.
                if (GameObjects[i] is Gem)
                {
                    if (!(GameObjects[i] as Gem).IsActive)
                    {
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }
                else if (GameObjects[i] is Pickup)
                {
                    if (!(GameObjects[i] as Pickup).IsActive)
                    {
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }
                else if (GameObjects[i] is Mine)
                {
                    if (!(GameObjects[i] as Mine).IsAlive)
                    {
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }
                else if (GameObjects[i] is Fighter)
                {
                    if (!(GameObjects[i] as Fighter).IsAlive)
                    {
                        // The object goes into the pool before RemoveAt, since both lines use
                        // index i.
                        RetiredFighters.Add((GameObjects[i] as Fighter));
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }
                else if (GameObjects[i] is Meteor)
                {
                    if (!(GameObjects[i] as Meteor).IsAlive)
                    {
                        RetiredMeteors.Add((GameObjects[i] as Meteor));
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }
                else if (GameObjects[i] is Asteroid)
                {
                    if (!(GameObjects[i] as Asteroid).IsAlive)
                    {
                        RetiredAsteroids.Add((GameObjects[i] as Asteroid));
                        GameObjects.RemoveAt(i);
                        CanContinue = true;
                    }
                }


                if (!CanContinue)
                {
                    // Planets are always active, with no frustum test.
                    if (GameObjects[i] is Planet)
                    {
                         this.ActiveGameObjects.Add(GameObjects[i]);
                    }
                    else
                    {
                        // Any overlap counts, so objects only partly inside the frustum are still
                        // drawn.
                        if (Cam.ViewFrustum.Contains(GameObjects[i].CompleteBoundingBox) !=
                                                      ContainmentType.Disjoint)
                        {

                            this.ActiveGameObjects.Add(GameObjects[i]);
                            
                        }

                        // The debris checks run after the frustum test. A piece that died this
                        // frame while in view is therefore still drawn once before it returns to
                        // its pool.
                        if (GameObjects[i] is StationDebris)
                        {
                            if (!(GameObjects[i] as StationDebris).IsAlive)
                            {
                                RetiredDebris.Add(GameObjects[i]);
                                GameObjects.RemoveAt(i);
                                CanContinue = true;
                            }
                        }

                        // Skipped when station debris was just removed, since index i no longer
                        // holds it.
                        if (!CanContinue)
                        {
                            if (GameObjects[i] is FighterDebris)
                            {
                                if (!(GameObjects[i] as FighterDebris).IsAlive)
                                {
                                    RetiredFighterDebris.Add(GameObjects[i]);
                                    GameObjects.RemoveAt(i);
                                }
                            }
                        }
                    }
                    
                }
            }

            // Portals update after every GameObject, in reverse order.
            for (int i = this.SpawnPortals.Count - 1; i >= 0; i--)
            {
                SpawnPortals[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Only the simple effect gets the passed technique, while the planet and normal-map
        /// effects keep their current techniques.
        /// </summary>
        public void Draw(EffectTechnique tech)
        {
            this.m_SimpleEffect.CurrentTechnique = tech;
            // Update filled ActiveGameObjects from the highest index down, so this reverse loop
            // draws objects in their GameObjects order. For example, objects at indexes 0, 1 and 2
            // are stored as 2, 1, 0 and drawn as 0, 1, 2.
            for (int i = ActiveGameObjects.Count - 1; i >= 0; i--)
            {
                    
                if (ActiveGameObjects[i] is Planet)
                {
                    ActiveGameObjects[i].Draw(m_PlanetEffect);
                }
                else
                {
                    // The effect is chosen per object: planets use the planet effect, objects with
                    // normal maps use the normal-map effect and all others use the simple effect.
                    if (ActiveGameObjects[i].HasNormalMap)
                    {
                        ActiveGameObjects[i].Draw(m_NormalMapEffect);
                    }
                    else
                    {
                        ActiveGameObjects[i].Draw(m_SimpleEffect);
                    }
                }

               
            }
        }

        /// <summary>
        /// Renders depth for the visible objects and for every spawn portal through the simple
        /// effect. It restores the default depth-stencil state first, so earlier passes cannot
        /// leave depth testing or writing off.
        /// </summary>
        public void DrawDepth(EffectTechnique tech)
        {
            m_SimpleEffect.CurrentTechnique = tech;
            m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            Vector4 eyepos = new Vector4(Cam.Position.X,
                                         Cam.Position.Y,
                                         Cam.Position.Z, 0);

            // Only the eye position is refreshed here. The other simple-effect parameters keep the
            // values set in Update.
            m_SimpleEffect.Parameters["vecEye"].SetValue(eyepos);

            for (int i = ActiveGameObjects.Count - 1; i >= 0; i--)
            {
                ActiveGameObjects[i].DrawDepth(m_SimpleEffect);
            }
            // Portals are depth-drawn without a frustum test, unlike in DrawEffects.
            for (int i = SpawnPortals.Count - 1; i >= 0; i--)
            {
                SpawnPortals[i].DrawDepth(m_SimpleEffect);
            }
        }

        public void DrawEffects()
        {
            // A fresh GameTime carries zero elapsed time. Particle timing comes from the GameTime
            // passed to Update, not from these calls.
            SmokeParticles.Draw(new GameTime());
            MeteorParticles.Draw(new GameTime());
            ShipSmokeParticles.Draw(new GameTime());

            for (int i = SpawnPortals.Count - 1; i >= 0; i--)
            {
                if (Cam.ViewFrustum.Contains(SpawnPortals[i].CompleteBoundingBox) != ContainmentType.Disjoint)
                {
                    SpawnPortals[i].Draw(m_SimpleEffect);   
                }
            }

            // This loop walks all GameObjects, not just the visible ones, so shots and effects of
            // objects outside the frustum are still drawn.
            for (int i = GameObjects.Count - 1; i >= 0; i--)
            {
               if (GameObjects[i] is StationPortal)
                {
                    (GameObjects[i] as StationPortal).DrawPortalEffect();
                }
                else if (GameObjects[i] is Gate)
                {
                    (GameObjects[i] as Gate).DrawGateEffect(spriteBatch);
                }
                else if (GameObjects[i] is Fighter)
                {
                    (GameObjects[i] as Fighter).DrawShots();
                }
                else if (GameObjects[i] is StationTurret)
                {
                    (GameObjects[i] as StationTurret).DrawShots();
                    (GameObjects[i] as StationTurret).DrawActiveTime(spriteBatch);
                }
            }
         
        }

        /// <summary>
        /// The object goes straight into GameObjects without pooling. It is first updated, and
        /// considered for drawing, on the next Update.
        /// </summary>
        public void AddObject(GameObject obj)
        {
            GameObjects.Add(obj);
        }

        public void AddSpawnPortal(GameObject obj)
        {
            SpawnPortals.Add(obj);
        }
    }
}
