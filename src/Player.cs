/*
 * Drives the player's ship: input changes velocity and target rotations, Update moves the ship one
 * axis at a time against its collision boxes, and Draw renders the ship plus a translucent overlay
 * model. Collision runs in two stages. A broad scan over the manager's game objects also handles
 * pickups, fuel platforms, triggers and portals. A detail test of four smaller boxes then applies
 * tile-specific effects. Damage lowers desthealth, which the shown health eases toward each frame,
 * and death starts a timer that ends in Respawn or game over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
    /// <summary>
    /// Holds its own movement, damage, fuel and sound state. The base GameObject supplies Position,
    /// IsAlive, CollisionRects and the model and color map passed to its constructor.
    /// </summary>
    public class Player : GameObject
    {
        //Max speed
        private const float MAXSPEED = 0.005f;

        /// <summary>
        /// Passed to the effect as NormalMap in Draw, while the color map is shared by the ship and
        /// the overlay model.
        /// </summary>
        private Texture2D m_NormalMap;
        //Transparent top model drawn over the ship
        private Model m_ModelTop;
        /// <summary>
        /// Absolute bone transforms of the overlay model, copied once in the constructor and
        /// combined with the ship's world matrix for each mesh in Draw.
        /// </summary>
        private Matrix[] m_BonesTop;
        /// <summary>
        /// Input-driven velocity. HandleInput clamps each axis to ±MAXSPEED, but gravity and
        /// collision bounces in Update change it without that clamp.
        /// </summary>
        public Vector3 Velocity;
        //speed from collision
        private Vector3 ShockVelocity = Vector3.Zero;
        /// <summary>
        /// Set by DetailCollision. When true, a collision in Update clears ShockVelocity and starts
        /// a tilt. When false, which happens on lift contact, the lift's push is kept.
        /// </summary>
        private bool ResetShock;
        /// <summary>
        /// Pull toward the nearest magnet cell, recomputed by CheckGravity each Update and added to
        /// Velocity scaled by elapsed milliseconds.
        /// </summary>
        private Vector3 Gravity;
        /// <summary>
        /// Small idle rotation offsets built from IdleWobbleAmount; they are the first rotations in
        /// the world matrix.
        /// </summary>
        private Vector3 IdleWobble = Vector3.Zero;
        /// <summary>
        /// Wobble is the current bounce tilt and DestWobble its target; Update swings one toward
        /// the other and flips the target until it dies out.
        /// </summary>
        private Vector2 Wobble;
        private Vector2 DestWobble;
        /// <summary>
        /// Phase of the idle sway, advanced by 0.01 per millisecond and set back to zero while
        /// parked on a fuel platform.
        /// </summary>
        private float IdleWobbleAmount;

        /// <summary>
        /// CanShoot and ShootTimer form the fire cooldown, and SmokeSpawnTimer throttles
        /// SpawnSmoke; both timers count down in Update.
        /// </summary>
        private bool CanShoot;
        private float ShootTimer;
        private float SmokeSpawnTimer;

        private int ammo;
        private int score;
        //Amount of fuel remaining
        private float fuel;
        //Amount of health remaining
        private float health;
        //target health, the shown health moves toward it
        private float desthealth;
        
        /// <summary>
        /// Latches the low-fuel warning so it plays once; it is cleared again when refueling lifts
        /// fuel above 20.
        /// </summary>
        private bool RefuelSoundPlayed;
        /// <summary>
        /// Update respawns only while Lives &gt; 0, and Respawn then decrements it. Starting at 3,
        /// the first three deaths respawn the ship and the fourth ends the game.
        /// </summary>
        internal Int32 Lives = 3;
        /// <summary>
        /// Multiplies the speed-based collision damage in Update. DetailCollision resets it to 1
        /// and raises it to 10 for gate bolts.
        /// </summary>
        private float CollisionDamageFactor = 1.0f;
        /// <summary>
        /// Tells Update whether the last collision test should cost health; it is false for fuel
        /// platform contact.
        /// </summary>
        private bool TakeCollisionDamage;
        /// <summary>
        /// True while the bottom box rests on a fuel platform, and HandleInput refuses Down input
        /// while it is set.
        /// </summary>
        private bool Refueling;
        /// <summary>
        /// Milliseconds left until respawn after Die; it counts down only while the ship is not
        /// alive.
        /// </summary>
        private int RespawnTimer;

        //ZapBeam for focus and destruct enemies
        private ZapBeam Beam;

        //respawn position
        public Vector3 StartPos;

        //Bounding Box can be used for collision 
        private Vector3 BroadBBoxSize = new Vector3(0.6f, 0.4f, 0.5f);
        /// <summary>
        /// BBoxSize1 to BBoxSize4 are half extents of the four detail boxes. The constructor
        /// centers them 0.3 up, at the origin, 0.3 down and 0.4 down.
        /// </summary>
        private Vector3 BBoxSize1 = new Vector3(0.15f, 0.15f, 0.5f);
        private Vector3 BBoxSize2 = new Vector3(0.55f, 0.15f, 0.5f);
        private Vector3 BBoxSize3 = new Vector3(0.4f, 0.1f, 0.5f);
        private Vector3 BBoxSize4 = new Vector3(0.1f, 0.05f, 0.1f);
        /// <summary>
        /// Five boxes relative to the ship's origin. Index 0 is the broad box and 1 to 4 are detail
        /// boxes; index 4, the small lowest one, detects fuel platforms. UpdateColRects offsets
        /// each by Position into CollisionRects at the same index.
        /// </summary>
        private List<BoundingBox> OriginBBs = new List<BoundingBox>();
        /// <summary>
        /// HandleInput sets DestRotation and Update eases Rotation toward it each frame.
        /// </summary>
        private Vector3 Rotation = Vector3.Zero;
        private Vector3 DestRotation = Vector3.Zero;
        
        //Collected gems
        public List<int> GemsCollected = new List<int>();

        //Multiple shots at a time
        private List<Lasershot> shots = new List<Lasershot>();
        /// <summary>
        /// Pool of idle Lasershot objects. Shoot moves one into shots and Update returns finished
        /// ones, so no shots are created after construction.
        /// </summary>
        private List<Lasershot> retiredshots = new List<Lasershot>();

        //Sound effects might be stored locally
        private List<SoundEffect> SoundEffects = new List<SoundEffect>();
        //Sound effect can be played only once at a time but other effect can be played at the same time 
        private SoundEffectInstance steersound;
        /// <summary>
        /// speech holds the one current voice line, and PlaySpeech disposes it before creating the
        /// next.
        /// </summary>
        private SoundEffectInstance speech;
        private SoundEffectInstance lasersound;
        private SoundEffectInstance zapsound;
        private SoundEffectInstance refuelsound;

        //character movement for speech
        //Animation for speech. Each char voice will be made by the mouth movement.
        private byte[] TalkAnims = new byte[] 
        {0,0,1,1,3,2,4,1,3,3,1,1,1,4,1,1,1,1,4,
         4,4,3,1,1,3,1,1,1,1,1,3,2,1,2,1,2,2,1,
         1,1,1,1,2,1,1,1,1,1,3,3,1,3,1,1,1,1};

        /// <summary>
        /// TalkAnims, TalkPauses and TalkLengths are read in parallel at the same speech number in
        /// PlaySpeech and passed to StartGUIHeadTalk. Each holds 56 entries, so a speech number
        /// must stay below 56 as well as inside the sound list.
        /// </summary>
        private int[] TalkPauses = new int[]
        {0,0,500,500,500,500,500,500,0,550,450,500,500,0,650,500,0,50,580,500,520,700,
         0,630,0,640,0,0,500,700,0,0,0,0,600,0,0,0,0,0,500,500,500,500,500,500,500,
         500,500,500,500,0,500,500,500,500};

        private int[] TalkLengths = new int[]
        {0,0,1500,1600,700,1700,800,800,1000,600,1600,1400,1300,1000,1200,1400,
         1800,1800,500,500,500,1300,2000,2200,900,1500,1300,1500,1700,1400,
         400,400,400,400,1800,1500,1400,2200,1700,1200,2500,2200,500,1700,4500,
         2200,3000,1300,500,500,1000,600,3500,3000,2000,2000};

        /// <summary>
        /// Ammo and Score are plain wrappers with no range checks; the constructor starts them at
        /// 1000 and 20000.
        /// </summary>
        public int Ammo
        {
            get { return ammo; }
            set { ammo = value; }
        }

        public int Score
        {
            get { return score; }
            set { score = value; }
        }

        //fuel never goes over 100
        public float Fuel
        {
            get { return fuel; }
            // Only the upper bound is kept here, so HandleInput clamps fuel at zero itself.
            set
            {
                fuel = value;
                if (fuel > 100.0f)
                {
                    fuel = 100.0f;
                }
            }
        }

        //health never goes over 100
        public float Health
        {
            get { return health; }
            // Setting Health changes the shown value at once. Damage and healing go through
            // desthealth instead, which Update makes health approach gradually.
            set
            {
                health = value;
                if (health > 100.0f)
                {
                    health = 100.0f;
                }
            }
        }

        /// <summary>
        /// soundEffects needs at least 16 entries because slots 0, 1 and 15 are read here, and the
        /// engine's list needs slot 20. PlaySpeech later uses speech numbers as indexes into
        /// soundEffects too.
        /// </summary>
        public Player(GameObjectManager manager, List<SoundEffect> soundEffects, Model model, Model modeltop, Texture2D colormap, Texture2D normalmap, Vector3 position)
            : base(manager, model, colormap, position)
        {
            m_ModelTop = modeltop;
            // Bone transforms are copied once here, so the overlay keeps the pose the model has at
            // construction.
            m_BonesTop = new Matrix[m_ModelTop.Bones.Count];
            m_ModelTop.CopyAbsoluteBoneTransformsTo(m_BonesTop);
            
            SoundEffects = soundEffects;
            steersound = SoundEffects[0].CreateInstance();
            lasersound = SoundEffects[1].CreateInstance();
            // Each instance's volume is scaled by the engine's SoundVolume at this point.
            steersound.Volume = 0.2f* m_Manager.m_Engine.SoundVolume;
            lasersound.Volume = 0.25f* m_Manager.m_Engine.SoundVolume;
            zapsound = SoundEffects[15].CreateInstance();
            refuelsound = m_Manager.m_Engine.SoundEffects[20].CreateInstance();
            zapsound.Volume = m_Manager.m_Engine.SoundVolume;
            refuelsound.Volume = m_Manager.m_Engine.SoundVolume;

            m_NormalMap = normalmap;
            CanShoot = true;

            //start with full capacity
            Fuel = 100.0f;
            // health and desthealth start equal, so Update has nothing to ease toward.
            health = 100.0f;
            desthealth = 100.0f;
     
            Ammo = 1000;
            Score = 20000;

            //Bounding Box can be used for collision 
            OriginBBs.Add(new BoundingBox(-1 * BroadBBoxSize, BroadBBoxSize));
            // Box 1 spans y 0.15 to 0.45 around the origin: the 0.3 offset plus or minus the 0.15
            // half extent.
            OriginBBs.Add(new BoundingBox((Vector3.Up * 0.3f) - BBoxSize1, (Vector3.Up * 0.3f) + BBoxSize1));
            OriginBBs.Add(new BoundingBox(BBoxSize2 * -1, BBoxSize2));
            OriginBBs.Add(new BoundingBox((Vector3.Down * 0.3f) - BBoxSize3, (Vector3.Down * 0.3f) + BBoxSize3));
            OriginBBs.Add(new BoundingBox((Vector3.Down * 0.4f) - BBoxSize4, (Vector3.Down * 0.4f) + BBoxSize4));

            //five layer of collision rect
            CollisionRects.Add(new BoundingBox());
            // CollisionRects must already hold five entries, because UpdateColRects assigns by
            // index rather than adding.
            CollisionRects.Add(new BoundingBox());
            CollisionRects.Add(new BoundingBox());
            CollisionRects.Add(new BoundingBox());
            CollisionRects.Add(new BoundingBox());
            // Places the boxes at the start position so collision tests have valid bounds before
            // the first Update.
            UpdateColRects();

            Beam = new ZapBeam(m_Manager.m_Engine, this, m_Manager.m_Engine.ZapTex, zapsound);
            for (int i = 0; i < 15; i++)
            {
                // Fifteen shots are created up front, so at most fifteen can be in flight at once.
                retiredshots.Add(new Lasershot(m_Manager.m_Engine, this, Color.White, Vector3.Zero, m_Manager.m_Engine.LaserTex, 0.0f, 0.3f));
            }
        }
        
        //Restart game in the case of the player dies with enough life count.
        public void Respawn()
        { 
            // Update reaches this only after the respawn timer runs out while Lives > 0.
            Position = StartPos;
            IsAlive = true;
            //start with full capacity
            Fuel = 100.0f;
            Health = 100.0f;
            desthealth = 100.0f;

            Wobble = Vector2.Zero;
            DestWobble = Vector2.Zero;
            Velocity = Vector3.Zero;
            ShockVelocity = Vector3.Zero;

            //reset fuel destruction and give some time back
            m_Manager.m_Engine.FuelDestructionSet = false;
            // Example: 3.0 seconds left becomes 25.0, while 12.0 left is kept.
            if (m_Manager.m_Engine.TimeCountdown <= 5.0f)
            {
                m_Manager.m_Engine.TimeCountdown = 25.0f;
            }
            // Decremented after respawning, so Lives counts the respawns still available.
            Lives--;
        }

        //Handle situations which the player dies such as the visible effects and sound.
        public override void Die()
        {
            // Setting IsAlive false makes Update run only the respawn countdown and both draw
            // methods return early. The speech number drawn below is 34 to 36 and is marked
            // important, so it cuts off any line still playing. The sound number is 4 to 6, and
            // the respawn delay is 1500 ms.
            IsAlive = false;
            //time to respawn
            RespawnTimer = 1500;
            //say something
            PlaySpeech(34 + m_Manager.random.Next(3), 1.0f, true);
            //start sound effect
            m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1.0f);
            
            //shock wave at the place
            m_Manager.m_Engine.StartShockEffect(Position, 0.8f, 0.0005f);
            //put the boom
            m_Manager.m_Engine.Particles.AddAnimParticle(0, Position + Vector3.Backward * 0.66f, m_Manager.random.Next(100), 0.0f, 100, 0, 16.0f);
            //put another boom
            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 1.04f, m_Manager.random.Next(100), 0.0f, 140, 0, 12.0f);
            //alien particle floating away from the wreck
            Particle alien = new Particle(m_Manager.m_Engine.Particles);
            //set the image to use
            alien.Texture = m_Manager.m_Engine.m_Alien;
            alien.TextureID = -1;
            alien.scale = 1.0f;
            alien.rotationspeed = 0.002f;
            alien.velocity = new Vector3(0.0f, 0.0f, 0.015f);
            //duration which it is meaningful.
            alien.lifespan = 1000.0f;
            alien.IsFading = false;
            //start at the player's position
            alien.position = Position;
            //Ready to draw
            alien.IsActive = true;
            //image width and height
            alien.width = 1.0f;
            alien.height = 1.0f;
            alien.currentlife = 0.0f;
            //hand it to the particle system
            m_Manager.m_Engine.Particles.AddParticle(alien);
            //ZapBeam effect
            Beam.IsActive = false;

            //debris flying away
            for (int i = 0, count = m_Manager.random.Next(15) + 3; i < count; i++)
            {
                //a random calculation
                float x = MathHelper.Lerp(CollisionRects[0].Min.X, CollisionRects[0].Max.X, (float)m_Manager.random.NextDouble());
                //a random calculation
                float y = MathHelper.Lerp(CollisionRects[0].Min.Y, CollisionRects[0].Max.Y, (float)m_Manager.random.NextDouble());
                //a random calculation
                float z = MathHelper.Lerp(CollisionRects[0].Min.Z, CollisionRects[0].Max.Z, (float)m_Manager.random.NextDouble());
                //add a debris piece
                m_Manager.CreateStationDebris(new Vector3(x, y, z));
            }
        }
        
        //Damage for the player. There is a decrease amount per tick for the visible effect.
        //Simple increase or decrease will make the screen unpleasant.
        public override void DrainLife(float amount)
        {
            //still alive
            if (desthealth > 0.0f)
            {
                //lower the target health
                desthealth -= amount;
                if (desthealth <= 0.0f)
                {
                    // Die runs once per life. After desthealth reaches zero or below, the guard
                    // above ignores further damage until Respawn sets it back to 100.
                    Die();
                }
            }
        }

        //Healing
        public void AddHealth(float amount)
        {
            //if the calculation goes over 100, treat it as 100 and stop taking more health
            desthealth = Math.Min(desthealth + amount, 100);
        }

        //Push the player in a direction
        public void AddShockVelocity(float angle, float strength)
        {
            // Zeroing Velocity lets the push replace the current motion. Example: angle 0 with
            // strength 0.008 gives ShockVelocity.X 0.008 and DestWobble.X 2.4, while angle π/2
            // gives ShockVelocity.Y 0.008 and DestWobble.Y -2.4.
            Velocity = Vector3.Zero;
            ShockVelocity.X = (float)Math.Cos(angle) * strength;
            ShockVelocity.Y = (float)Math.Sin(angle) * strength;
            DestWobble.Y = 0 - ShockVelocity.Y * 300;
            DestWobble.X = ShockVelocity.X * 300;
        }

        //Stop all the sound currnently played
        public void StopAllSounds()
        {
            zapsound.Stop();
            lasersound.Stop();
            steersound.Stop();
            // speech is null until the first PlaySpeech call, hence the check.
            if (speech != null)
                speech.Stop();
        }

        //Playing speech. A speech still playing is interrupted only by an important one, otherwise the new one is skipped
        public void PlaySpeech(int Nr, float volume, bool isImportant)
        {
            // While a line is playing, a new non-important line is dropped, and an important one
            // disposes the playing instance and starts at once. An instance that has finished is
            // disposed before it is replaced.
            if (speech != null)
            {
                if (speech.State == SoundState.Playing)
                {
                    if (isImportant)
                    {
                        speech.Dispose();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                    speech.Dispose();
            }
            speech = SoundEffects[Nr].CreateInstance();
            speech.Volume = volume * m_Manager.m_Engine.SoundVolume;
            speech.Play();
            // The head animation uses the same number Nr, and it is reached only when the sound
            // actually starts.
            m_Manager.m_Engine.StartGUIHeadTalk(TalkAnims[Nr], TalkPauses[Nr], TalkLengths[Nr]);
        }

        //Reset the target rotations
        public void ResetDestRotationX()
        {
            //0 by default
            DestRotation.X = 0.0f;
        }

        public void ResetDestRotationZ()
        {
            //0 by default
            DestRotation.Z = 0.0f;
        }

        public void ResetDestRotationY()
        {
            //0 by default
            DestRotation.Y = 0.0f;
        }

        //Handle the user input
        public void HandleInput(UserInput input, GameTime gameTime)
        {
            //during the go sequnce, the player can't move.
            if (m_Manager.m_Engine.GoTimer > 0) return;
            //Tick calcuation

            float speedStep = 0.00001f * ((float)gameTime.ElapsedGameTime.Milliseconds);
            //whether the player moved
            bool MoveAction = false;

            // One input is handled per call. Steering adds speedStep to one axis and clamps it: at
            // 16 ms the step is 0.00016, so going from rest to MAXSPEED 0.005 takes 32 calls.
            switch (input)
            {
                    // evaluate input value
                case UserInput.Up:
                {
                    //still have fuel
                    if (Fuel > 0)
                    {
                        //set speed and division speed
                        Velocity.Y = Math.Min(Velocity.Y + speedStep, MAXSPEED);
                        DestRotation.X = 0.0f;
                        SpawnSmoke(UserInput.Up);
                        MoveAction = true;
                    }
                    //no action
                    break;
                }
            
                case UserInput.Down:
                {
                    //still have fuel
                    if (Fuel > 0 && Refueling == false)
                    {
                        //set speed and division speed
                        Velocity.Y = Math.Max(Velocity.Y - speedStep, -MAXSPEED);
                        // Down also needs Refueling to be false, so the ship can't press down into
                        // a fuel platform. Its target rotation is a half turn about X, while Up
                        // brings X back to 0.
                        DestRotation.X = MathHelper.Pi;
                        SpawnSmoke(UserInput.Down);
                        MoveAction = true;
                    }
                    //no action
                    break;
                }
            
                case UserInput.Left:
                {
                    //still have fuel
                    if (Fuel > 0)
                    {
                        //set speed and division speed and rotate the posturelike the flying game design.
                        Velocity.X = Math.Max(Velocity.X - speedStep, -MAXSPEED);
                        // Left banks π/4 about Z and yaws a quarter turn, and Right uses the
                        // opposite signs.
                        DestRotation.Z = MathHelper.Pi / 4;
                        DestRotation.Y = -MathHelper.PiOver2;
                        SpawnSmoke(UserInput.Left);
                        MoveAction = true;
                    }
                    //no action
                    break;
                }
                    
                case UserInput.Right: 
                {
                    
                    //still have fuel
                    if (Fuel > 0)
                    {
                        //set speed and division speed and adjust the posture same as the flying game.
                        Velocity.X = Math.Min(Velocity.X + speedStep, MAXSPEED);
                        DestRotation.Z = -MathHelper.Pi / 4;
                        DestRotation.Y = MathHelper.PiOver2;
                        SpawnSmoke(UserInput.Right);
                        MoveAction = true;
                    }
                    //no action
                    break;
                }
                
                // The beam goes through Zap with no fuel check and no fuel cost, since MoveAction
                // stays false.
                case UserInput.Beam:
                {
                    //firing beam
                    Zap();
                    break;
                }
                
                case UserInput.None:
                {
                    //there is no input, but already sound for movemnet is played so stop it.
                    steersound.Stop();
                    break;
                }
            }

            // Fuel is spent only on frames where a steering input was accepted, and never in bonus
            // levels. At 0.001 per millisecond, a full tank lasts 100 seconds of steering.
            if (MoveAction)
            {
                //minus fuel for every move
                if (!m_Manager.m_Engine.bBonusLevel)
                {
                    //remained fuel
                    Fuel -= 0.001f * gameTime.ElapsedGameTime.Milliseconds;
                    if (Fuel < 0)
                    {
                        Fuel = 0;
                    }
                    // RefuelSoundPlayed latches, so the warning (speech 26 or 27) plays once per
                    // drop below 20 and is armed again by refueling above 20.
                    if ((Fuel < 20) && !RefuelSoundPlayed)
                    {
                        //Post a warning if fuel is lower than 20 percent
                        PlaySpeech(26 + m_Manager.random.Next(2), 1.0f, true);
                        RefuelSoundPlayed = true;
                    }
                }
                // The steering sound is started again whenever it has stopped while moving, and
                // the None input stops it.
                if (steersound.State != SoundState.Playing)
                {
                    //play sound for simple sound.
                    steersound.Play();
                }
            }
        }

        //fire a shot to Vector2 position
        public void Shoot(Vector2 Direction)
        {
            // Direction becomes an angle through Atan2(Y, X), for example (0, 1) gives π/2. The
            // shot starts 0.1 units from Position along Vector3.Forward.
            if (CanShoot)
            {
                // If all fifteen shots are in flight, no shot is fired, but the cooldown and sound
                // below still run.
                if (retiredshots.Count > 0)
                {
                    //reset the shot to the current position
                    retiredshots[0].Reset(Position + (Vector3.Forward * 0.1f), (float)Math.Atan2(Direction.Y, Direction.X));
                    //keep the shot information for the next tick
                    shots.Add(retiredshots[0]);
                    //the shot is in use now
                    retiredshots.RemoveAt(0);
                }

                CanShoot = false;
                //cooldown of about 250 ms
                ShootTimer = 2.5f;
                //start sound
                lasersound.Play();
            }
        }
        
        //firing the zap beam
        public void Zap()
        {
            // Update clears Beam.IsActive and the zapped gem's IsZapped flag at the end of every
            // frame, so whatever state this call sets lasts only until then.
            Beam.Zap();
        }

        //Smoke from the player
        private void SpawnSmoke(UserInput input)
        {
            //Smoke spawns at most every 20 ms
            if (SmokeSpawnTimer > 0) return;

            //smoke direction
            Vector3 Disp = Vector3.Zero;
            //Depth from the screen
            Disp.Z = -5 + (float)(m_Manager.random.NextDouble() * 10);

            //Follow the keyboard input
            switch(input)
            {
                // The smoke vector points against the steering direction, spread by up to ±1
                // sideways and ±5 in depth. For example, Up gives Y -10 with X between -1 and 1;
                // inputs other than the four directions leave X and Y at zero.
                case UserInput.Up:
                {
                    Disp.X = -1 + (float)(m_Manager.random.NextDouble() * 2);
                    Disp.Y = -10;
                    break;
                }

                case UserInput.Down:
                {
                    Disp.X = -1 + (float)(m_Manager.random.NextDouble() * 2);
                    Disp.Y = 10;
                    break;
                }

                case UserInput.Left:
                {
                    Disp.X = 10;
                    Disp.Y = -1 + (float)(m_Manager.random.NextDouble() * 2);
                    break;
                }

                case UserInput.Right:
                {
                    Disp.X = -10;
                    Disp.Y = -1 + (float)(m_Manager.random.NextDouble() * 2);
                    break;
                }
            }

            //after it is calculated, let the engine known
            m_Manager.ShipSmokeParticles.AddParticle(Position, Disp);
            //intervals between smokes
            SmokeSpawnTimer = 0.02f;
        }

        //Checking small piece of some objects. Collision will be set here
        private bool DetailCollision(int index)
        {
            // The flags are reset first so values from an earlier object don't carry over. The
            // caller reads TakeCollisionDamage, CollisionDamageFactor and ResetShock after this
            // returns.
            bool colliding = false;
            ResetShock = true;
            TakeCollisionDamage = false;
            CollisionDamageFactor = 1.0f;
            
            //each detail box except the broad one
            for (int j = 1; j < CollisionRects.Count; j++)
            {
                //each piece of the object
                for (int k = 0; k < m_Manager.GameObjects[index].CollisionRects.Count; k++)
                {
                    // Detail boxes 1 to 4 are paired with every box of object index. The first
                    // overlapping pair decides the outcome and returns true, so at most one tile
                    // effect is applied per call.
                    colliding = CollisionRects[j].Intersects(m_Manager.GameObjects[index].CollisionRects[k]);
                    if (colliding)
                    {
                        // The speech here is not important, so it is skipped while another line
                        // plays. The 0.001 threshold on |vx|+|vy| keeps resting contact silent.
                        if (Math.Abs(Velocity.X) + Math.Abs(Velocity.Y) > 0.001f)
                        {
                            //complain only while moving
                            PlaySpeech(m_Manager.m_Engine.COLLISIONSOUND + m_Manager.random.Next(4), 1.0f, false);
                            //play collision sound
                            m_Manager.m_Engine.PlaySound(7, 1.0f);
                        }

                        //start collision
                        TakeCollisionDamage = true;

                        
                        //Start detail applying

                        //SimpleStationTile is a class
                        if (m_Manager.GameObjects[index] is SimpleStationTile)
                        {
                            //gate bolts hurt more
                            if ((m_Manager.GameObjects[index] as SimpleStationTile).tileType == StationTileType.sttGateBolt)
                            {
                                //more damage
                                CollisionDamageFactor = 10.0f;
                                // A gate bolt costs 10 at once, and the factor of 10 also
                                // multiplies the speed damage Update applies for the same hit. For
                                // example, a speed sum of 0.005 adds 0.005 * 3000 * 10 = 150.
                                DrainLife(10.0f);
                            }

                            //sttLift is type for lift
                            if ((m_Manager.GameObjects[index] as SimpleStationTile).tileType == StationTileType.sttLift)
                            {
                                //unrotated lift pushes along X, otherwise along Y
                                if ((m_Manager.GameObjects[index] as SimpleStationTile).ZRotation == 0.0f)
                                {
                                    // For an unrotated lift, the ship is shifted 0.2 along X and
                                    // pushed with 0.008 along X. The direction depends on which
                                    // side of the lift's center the ship is on and where it lies
                                    // against an edge of the lift's first or second box; angle 0
                                    // pushes toward +X and π toward -X, matching the shift.
                                    if ((m_Manager.GameObjects[index] as SimpleStationTile).Position.X > Position.X)
                                    {
                                        if ((Position.X) > m_Manager.GameObjects[index].CollisionRects[0].Min.X)
                                        {
                                            Position.X += 0.2f;
                                            AddShockVelocity(0.0f, 0.008f);
                                        }
                                        else
                                        {
                                            Position.X -= 0.2f;
                                            AddShockVelocity(MathHelper.Pi, 0.008f);
                                        }
                                    }
                                    else
                                    {
                                        if (Position.X < m_Manager.GameObjects[index].CollisionRects[1].Max.X)
                                        {
                                            Position.X -= 0.2f;
                                            AddShockVelocity(MathHelper.Pi, 0.008f);
                                        }
                                        else
                                        {
                                            Position.X += 0.2f;
                                            AddShockVelocity(0.0f, 0.008f);
                                        }
                                    }
                                }
                                else
                                {
                                    // A rotated lift does the same along Y, where π/2 pushes
                                    // toward +Y and -π/2 toward -Y, again matching the position
                                    // shift.
                                    if ((m_Manager.GameObjects[index] as SimpleStationTile).Position.Y > Position.Y)
                                    {
                                        if (Position.Y < m_Manager.GameObjects[index].CollisionRects[0].Min.Y)
                                        {
                                            Position.Y -= 0.2f;
                                            AddShockVelocity(-MathHelper.PiOver2, 0.008f);
                                        }
                                        else
                                        {
                                            Position.Y += 0.2f;
                                            AddShockVelocity(MathHelper.PiOver2, 0.008f);
                                        }
                                    }
                                    else
                                    {
                                        if (Position.Y > m_Manager.GameObjects[index].CollisionRects[1].Max.Y)
                                        {
                                            Position.Y += 0.2f;
                                            AddShockVelocity(MathHelper.PiOver2, 0.008f);
                                        }
                                        else
                                        {
                                            Position.Y -= 0.2f;
                                            AddShockVelocity(-MathHelper.PiOver2, 0.008f);
                                        }
                                    }
                                }
                                // Lift contact always costs 10. Setting ResetShock false keeps the
                                // bounce code in Update from clearing the lift's push.
                                DrainLife(10.0f);
                                ResetShock = false;
                            } 
                        }
                        return true;
                    }
                }
            }

            // False means no detail box touched this object, so BroadCollision keeps scanning the
            // remaining objects.
            return false;
        }

        //Check collision once it is overlapped with others.
        private bool BroadCollision()
        {
            float closestDistance = 10000;

            // Debris, planets, mines, the universe and spawn portals are skipped. Pickups are
            // collected by distance, and everything else is tested by boxes; the first blocking
            // contact ends the scan with true, so objects later in the list are not visited in
            // that call.
            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                //except for these object
                if (!(m_Manager.GameObjects[i] is StationDebris) && 
                    !(m_Manager.GameObjects[i] is Planet) && 
                    !(m_Manager.GameObjects[i] is Mine) && 
                    !(m_Manager.GameObjects[i] is Universe) && 
                    !(m_Manager.GameObjects[i] is SpawnPortal))
                {
                    //distance calculation
                    float distance = 0;
                    Vector3 goPosition = m_Manager.GameObjects[i].Position;
                    Vector3.Distance(ref Position, ref goPosition, out distance);

                    // Pickups never block movement; they use the distance from Position to the
                    // pickup's center instead of boxes.
                    if (m_Manager.GameObjects[i] is Pickup)
                    {
                        // The speech calls in this branch are not important and are dropped while
                        // another line plays, but TakeIt runs either way.
                        if (distance < (m_Manager.GameObjects[i] as Pickup).PickUpDistance)
                        {
                            //points pickup
                            if (((m_Manager.GameObjects[i] as Pickup).PickUpType == PickupType.pt100pts) || 
                                ((m_Manager.GameObjects[i] as Pickup).PickUpType == PickupType.pt50Pts))
                            {
                                //plays speech
                                PlaySpeech(m_Manager.m_Engine.BONUSSPEECH + m_Manager.random.Next(6), 1.0f, false);
                                m_Manager.m_Engine.PlaySound(11, 0.1f);
                            }

                            //healthcare
                            if ((m_Manager.GameObjects[i] as Pickup).PickUpType == PickupType.ptHealth)
                            {
                                // Health here is the shown value, which may still lag behind
                                // desthealth.
                                if (Health > 20)
                                {
                                    PlaySpeech(12, 1.0f, false);
                                }
                                else//not quite helful
                                {
                                    PlaySpeech(25, 1.0f, false);
                                }
                                
                                //sounds
                                m_Manager.m_Engine.PlaySound(12, 1.0f);
                            }

                            //gem pickup
                            if ((m_Manager.GameObjects[i] as Pickup).PickUpType == PickupType.ptGem)
                            {
                                PlaySpeech(13, 1.0f, false);
                                m_Manager.m_Engine.PlaySound(4, 1.0f);
                            }
                            (m_Manager.GameObjects[i] as Pickup).TakeIt();
                        }
                    }
                    else
                    {
                        //remember the distance of the closest one
                        if (!(m_Manager.GameObjects[i] is Gem) && (distance < closestDistance))
                        {
                            closestDistance = distance;
                        }

                        // Refueling is cleared for every non-pickup object and set again while
                        // the ship stands on a fuel platform, where it blocks the Down input.
                        Refueling = false;
                        
                        //check each collision box of the object
                        for (int j = 0; j < m_Manager.GameObjects[i].CollisionRects.Count; j++)
                        {
                            // Only the broad box is tested against each object box; a hit hands
                            // the object's index to DetailCollision.
                            if (CollisionRects[0].Intersects(m_Manager.GameObjects[i].CollisionRects[j]))
                            {
                                if (DetailCollision(i))
                                {
                                    return true;
                                }
                            }
                            
                            //standing on a fuel platform refuels
                            if (m_Manager.GameObjects[i] is StationFuelPlatform)
                            {
                                // This runs on each pass of the box loop whatever the broad test
                                // found. It compares only box 4, the small box under the ship,
                                // with the platform's first box.
                                bool overfuel = CollisionRects[4].Intersects((m_Manager.GameObjects[i] as StationFuelPlatform).CollisionRects[0]);
                                if (overfuel)
                                {
                                    // Zeroing the phase holds the idle sway at its starting point
                                    // while the ship is parked.
                                    IdleWobbleAmount = 0;

                                    //refuel sound
                                    if ((fuel < 100) && refuelsound.State != SoundState.Playing)
                                    {
                                        // Refueling adds a fixed 0.1 per collision test whatever
                                        // the frame time, and Update tests twice per frame. An
                                        // empty tank therefore takes at least 500 frames to fill.
                                        refuelsound.Play();
                                    }
                                    
                                    //bottomless gasstation
                                    fuel = Math.Min(100.0f, fuel + 0.1f);
                                    //low alert
                                    if (fuel > 20.0f)
                                    {
                                        RefuelSoundPlayed = false;
                                    }
                                    Refueling = true;
                                    //no collision
                                    TakeCollisionDamage = false;
                                    // Returning true with TakeCollisionDamage false makes Update
                                    // back out of the step and bounce without damage, which holds
                                    // the ship on the platform.
                                    return true;
                                }
                            }
                        }

                        //Triggers activate on contact
                        if (m_Manager.GameObjects[i] is Trigger)
                        {
                            // A trigger is activated on every test while the broad box overlaps
                            // its TriggerRect, which can happen twice per frame.
                            if (CollisionRects[0].Intersects((m_Manager.GameObjects[i] as Trigger).TriggerRect))
                            {
                                (m_Manager.GameObjects[i] as Trigger).Activate();
                            }
                        }

                        //Portal can translate the position
                        if (m_Manager.GameObjects[i] is StationPortal)
                        {
                            // Only active portals teleport, and only when the broad box overlaps
                            // PortalRect rather than the portal's collision boxes.
                            if ((m_Manager.GameObjects[i] as StationPortal).IsActive)
                            {
                                if (CollisionRects[0].Intersects((m_Manager.GameObjects[i] as StationPortal).PortalRect))
                                {
                                    (m_Manager.GameObjects[i] as StationPortal).TeleportObject(this);
                                }
                            }
                        }

                        {
                            if (m_Manager.GameObjects[i] is StationFuelPlatform)
                            {
                                bool overfuel = CollisionRects[4].Intersects((m_Manager.GameObjects[i] as StationFuelPlatform).CollisionRects[0]);
                                if (overfuel)
                                {
                                    fuel = Math.Min(100.0f, fuel + 0.1f);
                                    //low alert
                                    if (fuel > 20.0f)
                                    {
                                        RefuelSoundPlayed = false;
                                    }
                                    //no collision
                                    TakeCollisionDamage = false;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // False lets Update keep the move on the axis just tested.
            return false;
        }

        //checking collision
        private bool TestCollision()
        {
            // Update calls this once after the Y step and once after the X step.
            if (BroadCollision())
            {
                return true;
            }
            return false;
        }

        //Setting gravity
        private void CheckGravity()
        {
            //the distance need to calculate
            float CurrentDistance = 10000;
            float Checkingdistance = 0;
            // Gravity is cleared first, so with no magnet within 2 units the ship feels no pull
            // this frame.
            Gravity = Vector3.Zero;
            Vector3 ClosestMagnet = Vector3.Zero;
            Vector3 CheckingMagnetPos = Vector3.Zero;

            //checkin only current position +3, -3
            for (int y = Math.Max(0, (int)-Position.Y - 3); y < Math.Min(60, (int)-Position.Y + 3); ++y)
            {
                // The magnet grid is 60 by 60, with row y at world Y = -y and column x at world X
                // = x, and only a window of up to 6 by 6 cells around the ship is scanned.
                // Example: at (10.4, -5.7) the rows are 2 to 7 and the columns 7 to 12.
                for (int x = Math.Max(0, (int)Position.X - 3); x < Math.Min(60, (int)Position.X + 3); ++x)
                {
                    //a magnet is there
                    if (m_Manager.m_Engine.Magnets[y, x] != 0)
                    {
                        //grid cell to world position
                        CheckingMagnetPos.X = x;
                        CheckingMagnetPos.Y = -y;
                        //distance is set
                        Vector3.Distance(ref Position, ref CheckingMagnetPos, out Checkingdistance);
                        //update the checking distance
                        if (Checkingdistance < CurrentDistance)
                        {
                            CurrentDistance = Checkingdistance;
                            ClosestMagnet.X = x;
                            ClosestMagnet.Y = -y;
                        }
                    }
                }
            }

            // The pull grows with distance up to 2 units, then drops to zero. Example: a magnet
            // 1.0 unit away gives 1.5e-6 per millisecond, so a 16 ms frame adds 2.4e-5 to
            // velocity, about half a percent of MAXSPEED.
            if (CurrentDistance < 2.0f)
            {
                Gravity = (ClosestMagnet - Position) * 0.000001f * 1.5f;
            }
        }

        //This method update the struct for BroadCollision
        private void UpdateColRects()
        {
            // The boxes are only moved, never rotated, so the ship's tilt does not change its
            // collision shape.
            for (int i = 0; i < 5; ++i)
            {
                CollisionRects[i] = new BoundingBox(Position + OriginBBs[i].Min, Position + OriginBBs[i].Max);
            }

            //the broad box is the complete box
            CompleteBoundingBox = CollisionRects[0];
        }

        //update per frame
        public override void Update(GameTime gameTime)
        {
            //Ticks
            int deltatime = gameTime.ElapsedGameTime.Milliseconds;

            //move the health toward its target
            if (desthealth != health)
            {
                // Eases the shown health toward desthealth by a fraction of 0.003 per millisecond,
                // which is 4.8% of the gap at 16 ms.
                health = MathHelper.Lerp(health, desthealth, 0.003f * deltatime);
            }

            #region RespawnCode  

            //Respawn involved first
            if (!IsAlive)
            {
                //for the respawn operation delay. 
                if (RespawnTimer > 0)
                {
                    // Counts down the 1500 set by Die in frame milliseconds, so respawn or game
                    // over comes about 1.5 seconds after death.
                    RespawnTimer -= deltatime;
                    if (RespawnTimer <= 0)
                    {
                        //respawn
                        if (Lives > 0)
                        {
                            Respawn();
                        }
                        else
                        {
                            //Physical dead!!!
                            m_Manager.m_Engine.GameOver();
                        }
                    }
                }
                // While dead, nothing else in Update runs: no physics, timers or shot updates.
                return;
            }
            #endregion
           
            #region PhysicsCode
            //idle wobble
            IdleWobble.X = (float)Math.Sin(IdleWobbleAmount) * 0.05f;
            IdleWobble.Y = (float)Math.Cos(IdleWobbleAmount) * 0.05f;
            IdleWobble.Z = (float)Math.Sin(IdleWobbleAmount) * 0.05f;
            // The phase rises steadily, so the idle sway is a slow sine and cosine motion of at
            // most 0.05 radians per axis.
            IdleWobbleAmount += 0.01f * deltatime;
            IdleWobble += Vector3.One * 0.0001f * deltatime;

            //shock applied
            ShockVelocity = Vector3.Lerp(ShockVelocity, Vector3.Zero, 0.003f * deltatime);

            // The fire cooldown falls by 0.01 per millisecond and smoke by 0.001, and CanShoot
            // returns only when ShootTimer reaches zero.
            if(ShootTimer > 0)
            {
                ShootTimer -=0.01f * deltatime;
                if (ShootTimer <= 0)
                {
                    ShootTimer = 0.0f;
                    CanShoot = true;
                }
            }

            if (SmokeSpawnTimer > 0)
            {
                SmokeSpawnTimer -=0.001f * deltatime;
            }
             
            // This is a dying swing: once Wobble comes within 0.01 of its target, the target flips
            // sign at 70% size. Example: 2.4 becomes -1.68, then 1.176, and so on until it is
            // below 0.001 and both are zeroed.
            if (Math.Abs(DestWobble.X) > 0.001f)
            {
                Wobble.X = MathHelper.Lerp(Wobble.X, DestWobble.X, 0.03f * deltatime);
                if (MathHelper.Distance(Wobble.X, DestWobble.X) < 0.01f)
                {
                    DestWobble.X = DestWobble.X * -0.7f;
                }
            }
            else
            {
                DestWobble.X = 0;
                Wobble.X = 0;
            }

            if (Math.Abs(DestWobble.Y) > 0.001f)
            {
                Wobble.Y = MathHelper.Lerp(Wobble.Y, DestWobble.Y, 0.03f * deltatime);
                if (MathHelper.Distance(Wobble.Y, DestWobble.Y) < 0.01f)
                {
                    DestWobble.Y = DestWobble.Y * -0.7f;
                }
            }
            else
            {
                DestWobble.Y = 0;
                Wobble.Y = 0;
            }

            // Zero exists to pass by reference to the Vector3.Lerp overload that damps Velocity
            // later. That damping moves Velocity toward zero by 0.0005 per millisecond, under 1%
            // per 16 ms frame, so the ship coasts.
            Vector3 Zero = Vector3.Zero;

            //rotation
            Rotation.X = MathHelper.Lerp(Rotation.X, DestRotation.X, 0.01f * deltatime);
            // Rotation eases toward its target by 0.01 per millisecond, which is 16% of the gap at
            // 16 ms.
            Rotation.Y = MathHelper.Lerp(Rotation.Y, DestRotation.Y, 0.01f * deltatime);
            Rotation.Z = MathHelper.Lerp(Rotation.Z, DestRotation.Z, 0.01f * deltatime);

            //apply gravity
            Velocity.X += Gravity.X * deltatime;
            Velocity.Y += Gravity.Y * deltatime;
            Velocity.Z += Gravity.Z * deltatime;

            // Motion is settled one axis at a time, Y first and then X, each followed by a box
            // update and a collision test. A blocked axis is stepped back while the other can
            // still slide along the obstacle.
            Position.Y += (Velocity.Y + ShockVelocity.Y) * deltatime;
            UpdateColRects();
            //check if collision happend
            if (TestCollision())
            {
                if (TakeCollisionDamage)
                {
                    // Damage scales with speed, using velocity before the bounce below changes it.
                    // At MAXSPEED on one axis it is 0.005 * 3000 = 15 before the factor.
                    DrainLife((Math.Abs(Velocity.X) + Math.Abs(Velocity.Y)) * 3000 * CollisionDamageFactor);
                }

                // The step is subtracted using the current velocities, then Y velocity reverses at
                // half strength and X is halved.
                Position.Y -= (Velocity.Y + ShockVelocity.Y) * deltatime;

                Velocity.Y = Velocity.Y * -0.5f;
                Velocity.X = Velocity.X * 0.5f;

                // After a normal hit, the shock push is cleared and a tilt proportional to the
                // bounce starts; for example, a bounced Velocity.Y of -0.0025 gives DestWobble.Y
                // 0.5. A lift hit leaves ResetShock false, so its push survives.
                if (ResetShock)
                {
                    DestWobble.Y = Velocity.Y * -200;
                    ShockVelocity = Vector3.Zero;
                }
            }

            Position.X += (Velocity.X + ShockVelocity.X) * deltatime;
            UpdateColRects();
            
            if (TestCollision())
            {
                if (TakeCollisionDamage)
                {
                    DrainLife((Math.Abs(Velocity.X) + Math.Abs(Velocity.Y)) * 3000 * CollisionDamageFactor);
                }

                Position.X = Position.X - (Velocity.X + ShockVelocity.X) * deltatime;
                Velocity.X = Velocity.X * -0.5f;
                Velocity.Y = Velocity.Y * 0.5f;

                if (ResetShock)
                {
                    DestWobble.X = Velocity.X * -200;
                    ShockVelocity = Vector3.Zero;
                }

                // The boxes are rebuilt after stepping back on X so they match the final position.
                // After the Y step-back they are rebuilt by the X move that follows.
                UpdateColRects();
            }

            //gravity is applied here
            CheckGravity();
            Beam.Update(gameTime);
            
            //damp the speed
            Vector3.Lerp(ref Velocity, ref Zero, 0.0005f * deltatime, out Velocity);

            //find out elements whether they are active
            for (int i = shots.Count-1; i >= 0; i--)
            {
                // Shots are walked backwards so RemoveAt doesn't skip the entry after a removed
                // one, and finished shots go back to the pool for reuse.
                shots[i].Update(gameTime);
                if (!shots[i].IsActive)
                {
                    //if it goes over target, retire it
                    retiredshots.Add(shots[i]);
                    shots.RemoveAt(i);
                }
            }

            //zapped gem
            if (Beam.ZappedGem != null)
            {
                // IsZapped and Beam.IsActive are cleared at the end of every Update, so beam state
                // lasts one frame unless it is set again.
                Beam.ZappedGem.IsZapped = false;
            }

            Beam.IsActive = false;
            #endregion
        }

        //Draw the shots
        public void DrawShots()
        {
            // The beam is drawn before the shots, while DrawShotsDepth draws only the shots.
            Beam.Draw();

            //Loop until it goes out of list
            for (int i = 0; i < shots.Count; i++)
            {
                shots[i].Draw();
            }
        }

        //Draw the shots with the effect informaiton
        public void DrawShotsDepth(Effect effect)
        {
            //Loop until it goes out of list
            for (int i = 0; i < shots.Count; i++)
            {
                shots[i].DrawDepth(effect);
            }
        }

        /// <summary>
        /// The effect must expose matWorldViewProj, matWorld, ColorMap, NormalMap and diffuseColor.
        /// </summary>
        public override void Draw(Effect effect)
        {   
            // In XNA's row-vector order the leftmost rotation applies first. The order is idle
            // sway, then yaw, roll and the X wobble about Z, then pitch and the Y wobble about X,
            // and last the move to Position. DrawDepth reuses the matrix built here.
            if (IsAlive == false)
                return;

            //calculate the world matirx
            m_WorldMatrix = Matrix.CreateRotationY(IdleWobble.Y) *
                            Matrix.CreateRotationZ(IdleWobble.Z) *
                            Matrix.CreateRotationX(IdleWobble.X) *
                            Matrix.CreateRotationY(Rotation.Y) *
                            Matrix.CreateRotationZ(Rotation.Z) *
                            Matrix.CreateRotationZ(Wobble.X) *
                            Matrix.CreateRotationX(Rotation.X) *
                            Matrix.CreateRotationX(Wobble.Y) *
                            Matrix.CreateTranslation(Position);
            
            //effect assignment
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            //effect per technique
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
            {
                // Every mesh part is drawn with the given effect for each pass, instead of the
                // model's own effects.
                effect.CurrentTechnique.Passes[i].Apply();

                //Drawing
                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);

                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 
                        m_Model.Meshes[j].MeshParts[k].VertexOffset, 
                        0, 
                        m_Model.Meshes[j].MeshParts[k].NumVertices, 
                        m_Model.Meshes[j].MeshParts[k].StartIndex, 
                        m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }
            }

            // The overlay is drawn second with BasicEffect at alpha 0.2 under non-premultiplied
            // blending, and that blend state stays set on the device after Draw returns.
            m_Manager.Graphics.BlendState = BlendState.NonPremultiplied;
            foreach (ModelMesh meshtop in m_ModelTop.Meshes)
            {
                foreach (BasicEffect beffect in meshtop.Effects)
                {
                    beffect.EnableDefaultLighting();
                    beffect.Texture = m_ColorMap;
                    beffect.Alpha = 0.2f;
                    beffect.View = m_Manager.m_Engine.cam.View;
                    beffect.Projection = m_Manager.m_Engine.cam.Projection;
                    beffect.Texture = m_ColorMap;
                    // Each overlay mesh uses its stored bone transform followed by the ship's
                    // world matrix, so it follows the same tilt and position.
                    beffect.World = m_BonesTop[meshtop.ParentBone.Index] * m_WorldMatrix;
                }
                meshtop.Draw();
            }
        }

        //depth pass
        public override void DrawDepth(Effect effect)
        {
            if (IsAlive == false)
                return;

            //world matrix calculation and invert
            Matrix worldMatrixInverted = Matrix.Invert(m_WorldMatrix);

            //effect parameters
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            // The inverse comes from m_WorldMatrix as last built in Draw, so it matches the pose
            // Draw last used.
            effect.Parameters["matInverseWorld"].SetValue(worldMatrixInverted);
            
            //effect per tehcnique
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
            {
                effect.CurrentTechnique.Passes[i].Apply();

                //drawing 
                for (int j = 0; j < m_Model.Meshes.Count; j++)
                {
                    for (int k = 0; k < m_Model.Meshes[j].MeshParts.Count; k++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[j].MeshParts[k].VertexBuffer);

                        m_Manager.Graphics.Indices = m_Model.Meshes[j].MeshParts[k].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 
                        m_Model.Meshes[j].MeshParts[k].VertexOffset, 
                        0, 
                        m_Model.Meshes[j].MeshParts[k].NumVertices, 
                        m_Model.Meshes[j].MeshParts[k].StartIndex, 
                        m_Model.Meshes[j].MeshParts[k].PrimitiveCount);
                    }
                }
            }
            //end of effect
        }
    }
}
