/*
 * Pools particles for the game's 3D scene and for its 2D interface. LoadContent builds every 3D
 * particle up front and parks it in deadparticles. The AddParticle and AddAnimParticle overloads
 * take the first pooled particle of the right kind, fill in its motion, life and look, and move it
 * to particles. Each frame, Update advances the active ones, returns expired ones to the pool and
 * sorts by depth; Draw then renders each as a textured quad through the particle's own
 * BasicEffect. UI particles stay in one list, are reused through their IsActive flag, and are
 * drawn with a SpriteBatch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace GemChase
{
    /// <summary>
    /// Base class for all particle classes
    /// </summary>
    public class BaseParticle
    {
        /// <summary>
        /// Texture the particle draws with; Particle and AnimParticle expose it through Texture,
        /// and Draw hands it to quadEffect.
        /// </summary>
        protected Texture2D texture;
        /// <summary>
        /// Cell or frame index into the texture; AnimParticle recomputes it every Update from the
        /// fraction of life used.
        /// </summary>
        protected int textureID;

        /// <summary>
        /// Position, velocity and acceleration are in world units per millisecond: each Update adds
        /// acceleration times the frame's milliseconds to velocity, then velocity times
        /// milliseconds to position.
        /// </summary>
        public Vector3 position;
        public Vector3 acceleration;
        public Vector3 velocity;
        /// <summary>
        /// Both lifetimes share one unit: currentlife gains 0.1 per elapsed millisecond, so a
        /// lifespan of 100 lasts one second, and the particle deactivates once currentlife passes
        /// lifespan.
        /// </summary>
        public float lifespan;
        public float currentlife;
        /// <summary>
        /// Spawn methods derive the 3D quad's width and height from scale; UIParticle passes it to
        /// SpriteBatch as the draw scale.
        /// </summary>
        public float scale;
        public Color color;
        public float width;
        public float height;
        /// <summary>
        /// Fade amount from 0 to 255 worked out in Update before it is copied into color.A.
        /// </summary>
        public float Alpha;
        /// <summary>
        /// ParticleSystem.Update moves 3D particles whose flag is false back to deadparticles,
        /// while UI particles are reused through this flag alone.
        /// </summary>
        public bool IsActive;
        public bool IsAnimated;
        private float rotation;
        /// <summary>
        /// Radians added to Rotation per elapsed millisecond when nonzero.
        /// </summary>
        public float rotationspeed;
        /// <summary>
        /// Added to scale per elapsed millisecond when nonzero; width and height are then rebuilt
        /// from scale.
        /// </summary>
        public float growthfactor;
        /// <summary>
        /// Setting the angle also refreshes RotationVector to the unit vector (cos, sin, 0), which
        /// Update passes to the quad; an angle of π/2 gives (0, 1, 0). Writing the rotation field
        /// directly leaves that vector unchanged.
        /// </summary>
        public float Rotation { get { return rotation; } set { rotation = value; RotationVector = Vector3.Normalize(new Vector3((float)Math.Cos(rotation), (float)Math.Sin(rotation), 0f)); } }
        /// <summary>
        /// Pixel rectangle of the texture cell picked by TextureID; UIParticle uses it as the
        /// SpriteBatch source rectangle.
        /// </summary>
        public Rectangle SourceRect = new Rectangle();
        /// <summary>
        /// When true, alpha ramps up over the first half of the life and down over the second; when
        /// false, alpha is held at 255.
        /// </summary>
        public bool IsFading = true;


        /// <summary>
        /// Geometry each 3D particle draws; Update rebuilds it from position, frame, rotation and
        /// size.
        /// </summary>
        public Quad quad;

        /// <summary>
        /// Each particle owns its own BasicEffect, so UnLoadContent disposes one per particle.
        /// </summary>
        public BasicEffect quadEffect;

        /// <summary>
        /// Owning system, used for the graphics device, the camera matrices and the shared particle
        /// texture.
        /// </summary>
        protected ParticleSystem psystem;

        protected Vector3 RotationVector;

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="PSystem"></param>
        public BaseParticle(ParticleSystem PSystem)
        {
            // The effect below is created on psystem.game's graphics device and textured with
            // ParticleTex, so both must exist first; LoadContent loads the texture before building
            // any particle.
            psystem = PSystem;
            position = Vector3.Zero;
            rotation = 0;
            scale = 1;
            // White with zero alpha, so a new particle is invisible until Update raises its alpha.
            color = new Color(255, 255, 255, 0);
            textureID = 0;
       
            // Placeholder 50 by 50 quad at the origin; the particle's first Update replaces its
            // position and size.
            quad = new Quad(Vector3.Zero, 0, Vector3.Backward, Vector3.Up, 50, 50, false);
            quadEffect = new BasicEffect(psystem.game.GraphicsDevice);
            quadEffect.World = Matrix.Identity;
            quadEffect.TextureEnabled = true;
            quadEffect.Texture = psystem.ParticleTex;

        }

        public virtual void Update(GameTime gameTime){}
        public virtual void Draw() { }


    }

    /// <summary>
    /// Envencapsulates a single particle drawn as a quad
    /// </summary>
    public class Particle : BaseParticle
    {
        /// <summary>
        /// Regular polling texture
        /// </summary>
        public Texture2D Texture { get { return texture; } set { texture = value; origin.X = width / 2; origin.Y = height / 2; } }

        /// <summary>
        /// Regular polling texture ID
        /// </summary>
        public int TextureID { get { return textureID; } 
            // Cells lie in a single row of 128-pixel squares, so ID 3 selects the rectangle
            // starting at x = 384.
            set { textureID = value; SourceRect.X = textureID * 128;
            SourceRect.Y = 0;
            SourceRect.Width = 128;
            SourceRect.Height = 128;
            }
        }
     
        /// <summary>
        /// Centre of a 128-pixel cell; the Texture setter overwrites it with half the current width
        /// and height.
        /// </summary>
        public Vector2 origin = new Vector2(64, 64);

        /// <summary>
        /// When nonzero, Update overrides width and height with a pulsing size.
        /// </summary>
        public float WobbleFactor;
        /// <summary>
        /// Phase of the pulse, advanced by a fixed 0.04 each Update whatever the frame time.
        /// </summary>
        private float WobbleCounter;
        public Rectangle CollisionRect = new Rectangle();
        public bool IsColliding = true;


        public Particle(ParticleSystem PSystem)
            : base(PSystem)
        {
            // Starts the fade variable at full; the visible alpha lives in color.A, which the base
            // constructor leaves at 0.
            Alpha = 255;
           
        }


        public override void  Update(GameTime gameTime)
        {
            // Whole milliseconds of the last frame; motion, life and spin all scale by it, so a 16
            // ms frame moves a particle with velocity (0.1, 0, 0) by 1.6 units.
            int deltaT = gameTime.ElapsedGameTime.Milliseconds;

            // Velocity is updated before position, so this frame's acceleration already affects
            // this frame's movement.
            velocity.X += acceleration.X * deltaT;
            velocity.Y += acceleration.Y * deltaT;
            velocity.Z += acceleration.Z * deltaT;
            position.X += velocity.X * deltaT;
            position.Y += velocity.Y * deltaT;
            position.Z += velocity.Z * deltaT;
            // With lifespan 200 the particle lives about 2 seconds.
            currentlife += .1f * deltaT;

            if (growthfactor != 0)
            {
                // Growth sizes the quad from the scale with the 5x factor the growing spawn
                // methods apply.
                scale += growthfactor * deltaT;
                width = 5 * scale;
                height = 5 * scale;
            }

            if (WobbleFactor != 0)
            {
                WobbleCounter += .04f;
                // Width swings between 0 and 2 × scale × WobbleFactor; with scale 4 and
                // WobbleFactor 3 it peaks at 24. This runs after growth, so wobble decides the
                // size when both are set. One full cycle takes about 157 updates (2π / 0.04).
                width = scale * ((1 + (float)Math.Sin(WobbleCounter)) * WobbleFactor);
                height = width;
            }

            if (rotationspeed != 0)
            {
                // Goes through the Rotation property so RotationVector follows the new angle.
                Rotation += rotationspeed * deltaT;
            }

            if (IsFading)
             {
                // With lifespan 200, Mid is 100. At currentlife 50 alpha is 127, and at 100 it
                // peaks at 255. At 150 it is (byte)(255 − 127.5) = 127, and at 200 it reaches 0;
                // the byte casts truncate.
                float Mid = lifespan / 2;
                if (currentlife <= Mid)
                {
                    Alpha = 255 * (currentlife / (Mid));
                    color.A = (byte)Alpha;
                }
                else
                {
                     Alpha = 255 * ((currentlife - Mid) / (Mid));
                     color.A = (byte)(255 - Alpha);

                }
             }
            else
                color.A = 255;  
            
           // Checked after the fade, so expiry wins and the zeroed alpha keeps this last frame
           // invisible; ParticleSystem.Update pools the particle on its next pass.
           if (currentlife > lifespan)
            {
                IsActive = false;
                color.A = 0;
            }
           // Rebuilt every frame so the vertices follow the current position, cell, rotation and
           // size.
           quad.Update(position, textureID, Vector3.Backward, RotationVector, width, height, false);
        }

        public override void Draw()
        {
            // Camera matrices are read at every draw, so a moving camera is followed without
            // touching the effect elsewhere.
            quadEffect.View = psystem.game.cam.View;
            // RGB tints through DiffuseColor, while color.A scaled to 0–1 goes separately into
            // Alpha.
            quadEffect.DiffuseColor = color.ToVector3();
            quadEffect.Projection = psystem.game.cam.Projection;

            quadEffect.Texture = texture;
            quadEffect.TextureEnabled = true;
            quadEffect.Alpha = color.A / 255f;

            foreach (EffectPass pass in quadEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Draws the quad's 4 vertices as 2 triangles from its index list, once per effect
                // pass.
                psystem.game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
        }
    }

    public class AnimParticle : BaseParticle
    {
        public Texture2D Texture { get { return texture; } set { texture = value; origin.X = width / 2; origin.Y = height / 2; } }
        public int TextureID
        {
            get { return textureID; }
            set
            {
                textureID = value; SourceRect.X = textureID * 128;
                SourceRect.Y = 0;
                SourceRect.Width = 128;
                SourceRect.Height = 128;
            }
        }

        internal Vector2 origin = new Vector2(64, 64);

        /// <summary>
        /// Cleared by every AddAnimParticle call; it forces the first Update to build the full quad
        /// before the cheaper per-frame path can be taken.
        /// </summary>
        internal bool InitialQuadSet = false;

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="PSystem"></param>
        public AnimParticle(ParticleSystem PSystem):base(PSystem)
        {
            color = Color.White;
            // The base constructor sets the angle without this vector, so it is filled here for
            // angle 0, giving (1, 0, 0).
            RotationVector = Vector3.Normalize(new Vector3((float)Math.Cos(Rotation), (float)Math.Sin(Rotation), 0f));
        }


        public override void Update(GameTime gameTime)
        {
            // The sheet is played as 64 frames spread across the life; with lifespan 100 and
            // currentlife 25, frame 16 is shown.
            float TextureFrames = 64;

            float renderFrame = TextureFrames * (currentlife / lifespan);

            // The frame is taken from the life before this update's advance below.
            textureID = (int)Math.Floor(renderFrame);

            velocity.X += acceleration.X * gameTime.ElapsedGameTime.Milliseconds;
            velocity.Y += acceleration.Y * gameTime.ElapsedGameTime.Milliseconds;
            velocity.Z += acceleration.Z * gameTime.ElapsedGameTime.Milliseconds;
            position.X += velocity.X * gameTime.ElapsedGameTime.Milliseconds;
            position.Y += velocity.Y * gameTime.ElapsedGameTime.Milliseconds;
            position.Z += velocity.Z * gameTime.ElapsedGameTime.Milliseconds;
            // Same life unit as Particle: 0.1 per millisecond.
            currentlife += .1f * gameTime.ElapsedGameTime.Milliseconds;

            if (rotationspeed != 0)
            {
                Rotation += rotationspeed * gameTime.ElapsedGameTime.Milliseconds;
            }

            if (growthfactor != 0)
            {
                scale += growthfactor * gameTime.ElapsedGameTime.Milliseconds;
                // Unlike Particle, the size equals scale with no 5x factor, matching
                // AddAnimParticle, which sets width and height to scale.
                width = scale;
                height = scale;
            }


            // Every AddAnimParticle overload clears IsFading, so these particles normally stay
            // fully opaque until expiry.
            if (IsFading)
            {

                float Mid = lifespan / 2;
                if (currentlife <= Mid)
                {
                    Alpha = 255 * (currentlife / (Mid));
                    color.A = (byte)Alpha;
                }
                else
                {
                    Alpha = 255 * ((currentlife - Mid) / (Mid));
                    color.A = (byte)(255 - Alpha);

                }
            }
            else
                color.A = 255;  
         
            if (currentlife > lifespan)
            {
                IsActive = false;
                color.A = 0;
            }
            // A freshly spawned particle gets one full rebuild so the quad takes its new position
            // and size; the early return skips the check below for that frame.
            if (!InitialQuadSet)
            {
                quad.Update(position, textureID, Vector3.Backward, RotationVector, width, height, false);
                InitialQuadSet = true;
                return;
            }

            // When nothing moves, spins or grows, only the frame index is passed on and the
            // geometry stays as built; any motion, spin or growth takes the full rebuild.
            if (velocity == Vector3.Zero && rotationspeed == 0 && growthfactor == 0)
                quad.Update(textureID, false);
            else
                quad.Update(position, textureID, Vector3.Backward, RotationVector, width, height, false);
        }

        /// <summary>
        /// Matches Particle.Draw, but TextureEnabled is left as the base constructor set it.
        /// </summary>
        public override void Draw()
        {
            quadEffect.View = psystem.game.cam.View;
            quadEffect.DiffuseColor = color.ToVector3();
            quadEffect.Projection = psystem.game.cam.Projection;

            // The sheet chosen at spawn from AnimParticleTex.
            quadEffect.Texture = texture;
            quadEffect.Alpha = color.A / 255f;

            foreach (EffectPass pass in quadEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                psystem.game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
        }
    }

    /// <summary>
    /// Explicit class to draw 2D particles for the UI
    /// </summary>
    public class UIParticle: BaseParticle
    {
        /// <summary>
        /// Regular polling texture ID
        /// </summary>
        public int TextureID
        {
            get { return textureID; }
            set
            {
                textureID = value;
                
                // Cells form a grid 8 wide of 128-pixel squares: ID 10 gives column 2, row 1, so
                // the source rectangle starts at (256, 128).
                int x = textureID % 8;
                int y = textureID / 8;
               
                SourceRect.X = x * 128;
                SourceRect.Y = y * 128;
                SourceRect.Width = 128;
                SourceRect.Height = 128;
            }
        }
     

        

        /// <summary>
        /// Centre of a 128-pixel cell, so the sprite is placed and rotated about its middle.
        /// </summary>
        public Vector2 origin = new Vector2(64, 64);

        public UIParticle(ParticleSystem PSystem)
            : base(PSystem)
        {
            Alpha = 255;
        }


        public override void Update(GameTime gameTime)
        {
            // Same per-millisecond units as the 3D particles, written with vector arithmetic.
            velocity += acceleration * (float)gameTime.ElapsedGameTime.Milliseconds;
            position += velocity * (float)gameTime.ElapsedGameTime.Milliseconds;
            currentlife += .1f * (float)gameTime.ElapsedGameTime.Milliseconds;

            if (rotationspeed != 0)
            {
                Rotation += rotationspeed * gameTime.ElapsedGameTime.Milliseconds;
            }

            // Mid is truncated to a whole number, so lifespan 25 gives Mid 12 and the fade peaks a
            // little before half life.
            float Mid = (int)(lifespan / 2);
            if (IsFading)
            {
                if (currentlife <= Mid)
                {
                    Alpha = 255 * (currentlife / Mid);

                    color.A = (byte)Alpha;
                }
                else
                {

                    Alpha = 255 * ((currentlife - Mid) / Mid);
                    color.A = (byte)(255 - Alpha);

                }
            }
            else
                color.A = 255;  

            if (currentlife > lifespan)
            {
                IsActive = false;
                color.A = 0;
            }

        }

        /// <summary>
        /// This is a new method, not an override, so DrawUIParticles calls it directly. Only X and
        /// Y of the position are used, shifted by Offset. The shared ParticleTex is drawn at the
        /// current scale and Rotation.
        /// </summary>
        public  void Draw(SpriteBatch spriteBatch,Vector2 Offset)
        {
            Vector2 Pos = new Vector2(position.X, position.Y) + Offset;
            spriteBatch.Draw(psystem.ParticleTex, Pos, SourceRect, color, Rotation, origin, scale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// Instantiable Class to hold and manipulate a list of particles
    /// </summary>
    public class ParticleSystem
    {
        /// <summary>
        /// Requested pool size for each kind, set by the constructor.
        /// </summary>
        private int particleCount;
        private int animparticleCount;
        private int uiparticleCount;
        
        /// <summary>
        /// How many of each kind exist so far; Update adds one per frame until these reach the
        /// requested sizes.
        /// </summary>
        private int particlesCreated;
        private int animparticlesCreated;
        private int uiparticlesCreated;
        

        /// <summary>
        /// Vertex declaration for quads
        /// </summary>
        public VertexDeclaration quadVertexDecl;

        /// <summary>
        /// Texture used for particles
        /// </summary>
        
        public Texture2D ParticleTex;
        /// <summary>
        /// Sprite sheets for animated particles; their order in LoadContent defines the TexID that
        /// AddAnimParticle takes.
        /// </summary>
        public List<Texture2D> AnimParticleTex = new List<Texture2D>();
       
        /// <summary>
        /// List of active partices
        /// </summary>
        public List<BaseParticle> particles;

        /// <summary>
        /// List of inactive particles
        /// </summary>
        public List<BaseParticle> deadparticles;

        /// <summary>
        /// List for the UI particles
        /// </summary>
        private List<UIParticle> uIParticles;

        public Color particleColor;

        /// <summary>
        /// Supplies the graphics device, the camera and the random generator used by spawns.
        /// </summary>
        public GemChaseGame game;

        /// <summary>
        /// No-default constructor
        /// </summary>
        /// <param name="game"></param>
        /// <param name="particleCount"></param>
        /// <param name="animparticleCount"></param>
        /// <param name="uiparticleCount"></param>
        public ParticleSystem(GemChaseGame game,int particleCount, int animparticleCount,int uiparticleCount)
        {
            // Only stores sizes and creates empty lists; no particle exists until LoadContent,
            // which needs the graphics device and the content.
            this.game = game;
            this.particleCount = particleCount;
            this.animparticleCount = animparticleCount;
            this.uiparticleCount = uiparticleCount;
            particleColor = Color.White;
            particles = new List<BaseParticle>();
            deadparticles = new List<BaseParticle>();
            uIParticles = new List<UIParticle>();
            // Copied from the VertexPositionNormalTexture layout.
            quadVertexDecl = new VertexDeclaration(VertexPositionNormalTexture.VertexDeclaration.GetVertexElements());
        }

        /// <summary>
        /// Unload content
        /// </summary>
        public void UnLoadContent()
        {

            // Empties the sheet list without disposing its entries, while ParticleTex is disposed
            // directly.
            AnimParticleTex.Clear();
            ParticleTex.Dispose();
            

            // Active and pooled particles alike lose their quad and have their effect disposed.
            foreach (BaseParticle bp in particles)
            {
                bp.quad = null;
                bp.quadEffect.Dispose();
            }
            particles.Clear();

            foreach (BaseParticle bp in deadparticles)
            {
                bp.quad = null;
                bp.quadEffect.Dispose();
            }
            deadparticles.Clear();
            // UI particles have only their effect to dispose.
            foreach (BaseParticle bp in uIParticles)
                bp.quadEffect.Dispose();
            uIParticles.Clear();
            quadVertexDecl.Dispose();
  
            
        }
        /// <summary>
        /// Load in Content;
        /// </summary>
        /// <param name="content"></param>
        public void LoadContent(ContentManager content)
        {
            // Must load before the loops below, since each particle's constructor hands this
            // texture to its effect.
            ParticleTex = content.Load<Texture2D>("Textures\\particles");
            // The order here sets the index: boom is TexID 0 and flash is TexID 8.
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\boom"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\explosion"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\explosion2"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\explosion1"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\pickup1"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\pickup2"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\pickup3"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\lightnings"));
            AnimParticleTex.Add(content.Load<Texture2D>("Textures\\flash"));
 
            // Builds the full pools now; the created counters then equal the requested sizes, so
            // the top-up in Update does nothing.
            for (int i = 0; i < particleCount; i++)
                CreateParticle(ParticleTex);
            for (int i = 0; i < animparticleCount; i++)
                CreateAnimParticle();
            for (int i = 0; i < uiparticleCount; i++)
                CreateUIParticle();

        }

        /// <summary>
        /// Create a regular particle
        /// </summary>
        /// <param name="Tex"></param>
        protected void CreateParticle(Texture2D Tex)
        {
            // A new particle starts in the pool with the shared texture and IsActive false.
            Particle p = new Particle(this);
            p.Texture = Tex;
            deadparticles.Add(p);
            particlesCreated++;
        }

        protected void CreateAnimParticle()
        {
            AnimParticle p= new AnimParticle(this);
            deadparticles.Add(p);
            animparticlesCreated++;
        }

        /// <summary>
        /// Create a 2D UI particle
        /// </summary>
        protected void CreateUIParticle()
        {
            // UI particles go straight into their own list and stay inactive until AddUIParticle
            // picks them.
            UIParticle p = new UIParticle(this);
            p.position = Vector3.Zero;
            p.scale = 1;
            uIParticles.Add(p);
            uiparticlesCreated++;
        }

        /// <summary>
        /// Add a particle with an associated texture ID using the given parameters
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="Velocity"></param>
        /// <param name="Acceleration"></param>
        /// <param name="Fade"></param>
        /// <param name="Rotation"></param>
        public void AddParticle(int TexID,
            Vector3 Position,
            Vector3 Velocity,
            Vector3 Acceleration,
            bool Fade,
            float Rotation,
            float RotationSpeed,
            int LifeSpan,
            float Scale,
            float GrowthFactor,
            float WobbleFactor)
        {
            // Takes the first Particle in the pool, skipping AnimParticles; if none is pooled, the
            // request is dropped without error. Removing at i and returning at once keeps the loop
            // index valid.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is Particle)
                {
                    deadparticles[i].position = Position;
                    deadparticles[i].velocity = Velocity;
                    // The quad is five times Scale, so Scale 4 gives 20 by 20; Particle.Update
                    // keeps this factor when growing.
                    deadparticles[i].width = 5 * Scale;
                    deadparticles[i].height = 5 * Scale;
                    deadparticles[i].acceleration = Acceleration;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = 0;
                    deadparticles[i].scale = Scale;
                    deadparticles[i].growthfactor = GrowthFactor;
                    deadparticles[i].rotationspeed = RotationSpeed;
                    (deadparticles[i] as Particle).WobbleFactor = WobbleFactor;
                    ((Particle)deadparticles[i]).TextureID = TexID;
                    deadparticles[i].IsFading = Fade;
                   
                    // Alpha 0 at spawn so a fading particle ramps in from transparent.
                    deadparticles[i].color = new Color(255, 255, 255, 0);
                    // Set through the property so RotationVector matches the angle.
                    deadparticles[i].Rotation = Rotation;
                    deadparticles[i].IsActive = true;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }
       /// <summary>
        /// Just add existing particle into the particles list
       /// </summary>
       /// <param name="particle_"></param>
        public void AddParticle(Particle particle_)
        {
            // Adds the particle as it is, with no pooling, reset or activation; one whose IsActive
            // is false moves into deadparticles on the next Update.
            particles.Add(particle_);
        }
        /// <summary>
        /// Add a particle, with control over the initial position within the lifecycle
        /// and control over lifespan
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="Velocity"></param>
        /// <param name="Acceleration"></param>
        /// <param name="Fade"></param>
        /// <param name="LifeSpan"></param>
        /// <param name="CurrentLife"></param>
        /// <param name="Scale"></param>
        public void AddParticle(int TexID,
            Vector3 Position,
            Vector3 Velocity,
            Vector3 Acceleration,
            bool Fade,
            int LifeSpan,
            int CurrentLife,
            float Scale,
            bool Colliding,
            float GrowthFactor,
            float WobbleFactor,
            Color col)
        {
            // Same pool search as the first overload, but CurrentLife chooses the starting point
            // in the life, spin is forced to 0 and the angle is random.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is Particle)
                {
                    deadparticles[i].position = Position;
                    deadparticles[i].velocity = Velocity;
                    // The size is truncated to whole units: Scale 2.5 gives 12.5, stored as 12.
                    deadparticles[i].width =(int)(5*Scale);
                    deadparticles[i].height = (int)(5 * Scale);
                    deadparticles[i].acceleration = Acceleration;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].scale = Scale;
                    deadparticles[i].growthfactor = GrowthFactor;
                    deadparticles[i].rotationspeed = 0;
                    (deadparticles[i] as Particle).WobbleFactor = WobbleFactor;
                    ((Particle)deadparticles[i]).TextureID = TexID;
                    deadparticles[i].IsFading = Fade;
                    ((Particle)deadparticles[i]).IsColliding = Colliding;
                    
                    // The caller's RGB is kept, but alpha is reset to 0 so fading starts from
                    // transparent.
                    deadparticles[i].color = col;
                    deadparticles[i].color.A = 0;
                    // Random starting angle from 0 up to 7 radians, a little over one full turn.
                    deadparticles[i].Rotation = (float)game.random.NextDouble() *7;
                    deadparticles[i].IsActive = true;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }


        /// <summary>
        /// All parameters are passed in manually. Used to simulate various collision things
        /// like metoers and projectiles
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="Velocity"></param>
        /// <param name="Acceleration"></param>
        /// <param name="Fade"></param>
        /// <param name="LifeSpan"></param>
        /// <param name="CurrentLife"></param>
        /// <param name="Scale"></param>
        /// <param name="Colliding"></param>
        public void AddParticle(int TexID,
            Vector3 Position,
            Vector3 Velocity,
            Vector3 Acceleration,
            bool Fade,
            int LifeSpan,
            int CurrentLife,
            float Scale,
            bool Colliding,
            float WobbleFactor,
            Color col)
        {
            // Unlike the other overloads, the search also requires IsActive to be false. The quad
            // is sized at Scale itself with no 5x factor, and growth and spin are cleared.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is Particle && deadparticles[i].IsActive == false)
                {
                    deadparticles[i].position = Position;
                    deadparticles[i].velocity = Velocity;
                    // Scale 20 gives a 20 by 20 quad.
                    deadparticles[i].width =(int)Scale;
                    deadparticles[i].height = (int)Scale;
                    deadparticles[i].acceleration = Acceleration;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].scale = Scale;
                    deadparticles[i].growthfactor = 0;
                    deadparticles[i].rotationspeed = 0;
                    (deadparticles[i] as Particle).WobbleFactor = WobbleFactor;
                    ((Particle)deadparticles[i]).TextureID = TexID;
                    deadparticles[i].IsFading = Fade;
                    ((Particle)deadparticles[i]).IsColliding = Colliding;
                    //Alpha must be 0
                    deadparticles[i].color = col;
                    deadparticles[i].color.A = 0;
                    deadparticles[i].Rotation = (float)game.random.NextDouble() * 7;
                    deadparticles[i].IsActive = true;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }


      /// <summary>
        /// Use when particle isnt moving anywhere, uses its own lifespan
      /// </summary>
      /// <param name="TexID"></param>
      /// <param name="Position"></param>
      /// <param name="Velocity"></param>
      /// <param name="Acceleration"></param>
      /// <param name="Fade"></param>
      /// <param name="LifeSpan"></param>
      /// <param name="CurrentLife"></param>
      /// <param name="Scale"></param>
        public void AddParticle(int TexID,
            Vector3 Position,
            Vector3 Velocity,
            Vector3 Acceleration,
            bool Fade,
            int LifeSpan,
            int CurrentLife,
            float Scale,
            bool Colliding,
            float GrowthFactor,
            float WobbleFactor,
            float Rotation,
            float RotationSpeed,
            Color col)
        {
            // The caller supplies both angle and spin here, with the 5x size rule of the first
            // overload.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is Particle)
                {
                    deadparticles[i].position = Position;
                    deadparticles[i].velocity = Velocity;
                    deadparticles[i].width = 5 * Scale;
                    deadparticles[i].height = 5 * Scale;
                    deadparticles[i].acceleration = Acceleration;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].scale = Scale;
                    deadparticles[i].growthfactor = GrowthFactor;
                    (deadparticles[i] as Particle).WobbleFactor = WobbleFactor;
                    ((Particle)deadparticles[i]).TextureID = TexID;
                    deadparticles[i].IsFading = Fade;
                    ((Particle)deadparticles[i]).IsColliding = Colliding;

                    deadparticles[i].color = col;
                    deadparticles[i].color.A = 0;
                    deadparticles[i].Rotation = Rotation;
                    deadparticles[i].rotationspeed = RotationSpeed;
                    deadparticles[i].IsActive = true;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// No moving particle. Used for adding animated explosions
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="LifeSpan"></param>
        /// <param name="CurrentLife"></param>

        public void AddAnimParticle(int TexID,Vector3 Position,
            int LifeSpan,
            int CurrentLife,
            float scale)
        {
            // Takes the first pooled AnimParticle. TexID indexes AnimParticleTex, so a value
            // outside 0–8 makes the list indexer throw. Velocity and acceleration are not set
            // here.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is AnimParticle)
                {
                    ((AnimParticle)deadparticles[i]).InitialQuadSet = false;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].position = Position;
                    deadparticles[i].scale = scale;
                    deadparticles[i].width = scale;
                    deadparticles[i].height = scale;
                    deadparticles[i].Rotation = (float)game.random.NextDouble() * 7;
                    deadparticles[i].rotationspeed = 0;
                    deadparticles[i].growthfactor = 0;
                    ((AnimParticle)deadparticles[i]).Texture = AnimParticleTex[TexID];
                    deadparticles[i].IsActive = true;
                    // No fade: animated sheets show at full alpha until expiry.
                    deadparticles[i].IsFading = false;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// No moving particle. Used for adding animated explosions. Customize a lot
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="LifeSpan"></param>
        /// <param name="CurrentLife"></param>

        public void AddAnimParticle(int TexID, Vector3 Position,
            float Rotation, 
            float RotationSpeed, 
            int LifeSpan,
            int CurrentLife,
            float scale)
        {
            // Same as above, but the caller picks the angle and the spin instead of a random
            // angle.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is AnimParticle)
                {
                    ((AnimParticle)deadparticles[i]).InitialQuadSet = false;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].position = Position;
                    deadparticles[i].scale = scale;
                    deadparticles[i].width = scale;
                    deadparticles[i].height = scale;
                    deadparticles[i].Rotation =Rotation;
                    deadparticles[i].rotationspeed = RotationSpeed;
                    deadparticles[i].growthfactor = 0;
                    ((AnimParticle)deadparticles[i]).Texture = AnimParticleTex[TexID];
                    deadparticles[i].IsActive = true;
                    deadparticles[i].IsFading = false;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }


         /// <summary>
        /// No moving particle, but growing. Used for adding animated explosions. Customize a lot
        /// </summary>
        /// <param name="TexID"></param>
        /// <param name="Position"></param>
        /// <param name="LifeSpan"></param>
        /// <param name="CurrentLife"></param>

        public void AddAnimParticle(int TexID, Vector3 Position,
            float Rotation,
            float RotationSpeed,
            float GrowthFactor,
            int LifeSpan,
            int CurrentLife,
            float scale)
        {
            // Adds a growth rate; AnimParticle.Update then sets width and height to the growing
            // scale each frame, which always takes the full quad rebuild.
            for (int i = 0; i < deadparticles.Count; i++)
            {
                if (deadparticles[i] is AnimParticle)
                {
                    ((AnimParticle)deadparticles[i]).InitialQuadSet = false;
                    deadparticles[i].lifespan = LifeSpan;
                    deadparticles[i].currentlife = CurrentLife;
                    deadparticles[i].position = Position;
                    deadparticles[i].scale = scale;
                    deadparticles[i].width = scale;
                    deadparticles[i].height = scale;
                    deadparticles[i].Rotation = Rotation;
                    deadparticles[i].rotationspeed = RotationSpeed;
                    deadparticles[i].growthfactor = GrowthFactor;
                    ((AnimParticle)deadparticles[i]).Texture = AnimParticleTex[TexID];
                    deadparticles[i].IsActive = true;
                    deadparticles[i].IsFading = false;
                    particles.Add(deadparticles[i]);
                    deadparticles.RemoveAt(i);
                    return;
                }
            }
        }


        public void AddUIParticle(int TexID,
            Vector3 Position,
            Vector3 Velocity,
            Vector3 Acceleration,
            bool Fade,
            int LifeSpan,
            int CurrentLife,
            float Scale,
            float Rotation,
            Color col)
        {
            // Reuses the first UI particle whose IsActive is false; when all are active the
            // request is dropped. UI particles never leave uIParticles, so no list moves happen.
            for (int i = 0; i < uIParticles.Count; i++)
            {
                if ( uIParticles[i].IsActive== false)
                {
                    uIParticles[i].position = Position;
                    uIParticles[i].velocity = Velocity;
                    uIParticles[i].width = (int)Scale;
                    uIParticles[i].height = (int)Scale;
                    uIParticles[i].acceleration = Acceleration;
                    uIParticles[i].lifespan = LifeSpan;
                    uIParticles[i].currentlife = CurrentLife;
                    uIParticles[i].scale = Scale;
                    uIParticles[i].TextureID = TexID;
                    uIParticles[i].IsFading = Fade;
                    uIParticles[i].color =col;
                    // Alpha starts at 0, as for the 3D spawns.
                    uIParticles[i].color.A = 0;
                    uIParticles[i].rotationspeed = Rotation;
                    uIParticles[i].IsActive = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Sorts by Z: particles with lower Z come first and are drawn first.
        /// </summary>
        private static int CompareZ(BaseParticle x, BaseParticle y)
        {
            // Equal depths return 0; List.Sort is not stable, so particles at the same Z may swap
            // draw order between frames.
            if (x.position.Z > y.position.Z)
                return 1;
            if (y.position.Z > x.position.Z)
                return -1;
            return 0;
        }
        /// <summary>
        /// Update each quad and fire off particles as necessary
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // Creates at most one particle of each kind per frame while fewer than requested
            // exist.
            if (particlesCreated < particleCount)
                CreateParticle(ParticleTex);
            if(animparticlesCreated<animparticleCount)
                CreateAnimParticle();
            if(uiparticlesCreated<uiparticleCount)
                CreateUIParticle();

            
            // Walks backwards so RemoveAt does not skip the next element. A particle that expires
            // during its own Update stays in particles for this frame and is pooled on the next
            // call.
            for (int index = particles.Count - 1; index >= 0; index--)
            {
                if (particles[index].IsActive)
                    particles[index].Update(gameTime);
                else
                {
                    deadparticles.Add(particles[index]);
                    particles.RemoveAt(index);
                }
            }

            

            // Inactive UI particles are skipped and left in place for reuse.
            for (int index = uIParticles.Count - 1; index >= 0; index--)
            {
                if (uIParticles[index].IsActive)
                {
                    uIParticles[index].Update(gameTime);
                }
            }
            // Sorting after the updates orders drawing by each particle's current depth.
            particles.Sort(CompareZ);
        }

        /// <summary>
        /// Draw the particle system
        /// </summary>
        public void Draw()
        {
            
            // Depth is tested but not written, so solid geometry hides translucent quads but the
            // quads do not hide each other.
            game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            // Colour alpha is blended as straight rather than premultiplied, matching the alpha
            // kept in color.A; this blend state stays set after Draw returns.
            game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            // Draws in the ascending-Z order left by Update.
            for (int i = 0; i < particles.Count; i++)
                particles[i].Draw();
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        public void  DrawUIParticles(SpriteBatch spriteBatch,Vector2 Offset)
        {
            // Begins and ends its own batch, so the caller must not already have this SpriteBatch
            // open.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            for (int i = 0; i < uIParticles.Count; i++)
            {
                if (uIParticles[i].IsActive)
                {
                    uIParticles[i].Draw(spriteBatch, Offset);
                }
            }
            spriteBatch.End();
        }

        
    
        
    }
}
