/*
 * Drives an enemy fighter that, after ReSpawn, flies a short waypoint path onto the z = 0 plane
 * and then circles the point (30, -30, 0), cycling between retreating, searching for a new
 * position and attacking. Each Update first advances its pooled laser shots, then counts down the
 * gun cooldown and moves toward the current waypoint. It then adds or replaces waypoints when the
 * last one is reached, fires while attacking, and finally rebuilds its three collision boxes and
 * tests them, broad phase before detail. Die spreads blast damage and push to the player and
 * nearby mines, and Draw renders the corpse and wings models with one world matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public class Fighter:GameObject
    {
        Texture2D m_NormalMap;

        /// <summary>
        /// Heading in radians in the XY plane. TurnToFace turns it by at most 0.025 per Update, and
        /// it drives flight near the plane and the model's Z rotation.
        /// </summary>
        float ShipRotation = 0;
       Vector3 Velocity = Vector3.Zero;
       Vector3 Destination = Vector3.Zero;
       /// <summary>
       /// External push set by AddShockVelocity. Update damps it toward zero each frame and
       /// reverses it with Velocity on a bounce.
       /// </summary>
       Vector3 ShockVelocity = Vector3.Zero;
       /// <summary>
       /// Unit vector from the fighter toward the current waypoint. It places the front and rear
       /// collision boxes and the muzzle point in Shoot.
       /// </summary>
       Vector3 ForwardVector = Vector3.Zero;
       Vector3 RotationForwardVector = Vector3.Zero;
       Vector3 RotationDir = Vector3.Zero;

        /// <summary>
        /// Shots in flight, while retiredshots holds idle ones for reuse, so a shot object moves
        /// between the two lists instead of being created for each shot.
        /// </summary>
        List<Lasershot> shots = new List<Lasershot>();
        List<Lasershot> retiredshots = new List<Lasershot>();
        /// <summary>
        /// ActWaypoint indexes the point being flown to; reaching the last point triggers the state
        /// step in Update.
        /// </summary>
        List<Vector3> Waypoints=new List<Vector3>();
        FighterState State=FighterState.fsRetreating;
        public bool IsActive = true;

        Model m_WingsModel;

        Mothership mothership;

        int ActWaypoint;

        float Speed;

       Ray LookAroundRay;

       /// <summary>
       /// Angle on the circle around (30, -30) where new waypoints are placed. The attack ray and
       /// the shot direction use Angle plus π, which points back across the circle.
       /// </summary>
       float Angle;
       float Dist;

       /// <summary>
       /// Shoot clears CanShoot, and Update sets it again once ShootTimer has counted down from 12
       /// to zero.
       /// </summary>
       bool CanShoot;
       float ShootTimer;

        /// <summary>
        /// Half extents of each of the three collision boxes, so every box is 1 by 0.5 by 1 units.
        /// </summary>
        Vector3 BoundingBoxVolume = new Vector3(0.5f, 0.25f, 0.5f);
      
        public Fighter(GameObjectManager manager, Model corpsemodel, Model wingsmodel, Texture2D colormap, Texture2D normalmap, Vector3 position,Vector3 destination)
            : base(manager, corpsemodel, colormap, position)
        {
            // Speed is in units per millisecond, here 0.0005 plus up to 0.0001; ReSpawn and Update
            // overwrite it.
            Speed = 0.0005f+(float)(m_Manager.random.NextDouble() / 10000);
            m_NormalMap = normalmap;
            m_WingsModel = wingsmodel;
            Destination = destination;
            // Three equal boxes are added so Update can overwrite indices 0 to 2 each frame as the
            // centre, front and rear boxes.
            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            CollisionRects.Add(new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume));
            Life = 70;
            // The fighter starts inactive; ReSpawn sets IsActive and IsAlive before it moves.
            IsActive = false;
            CanShoot = true;
            LookAroundRay = new Ray();

            // Ten shots are created up front, which caps how many this fighter can have in flight
            // at once.
            for (int i = 0; i < 10; i++)
            {
                retiredshots.Add(new Lasershot(m_Manager.m_Engine, this, Color.White, Vector3.Zero, m_Manager.m_Engine.EnemyLaserTex, 0, 0.6f));
            }
        }

        /// <summary>
        /// Reactivates the fighter at position and gives it a four-point approach path that ends at
        /// destination. XNA's Forward is (0, 0, -1) and Left is (-1, 0, 0), so a spawn at the
        /// origin gives (50, 50, 50), (50, 50, 0), (40, 50, -50) and then destination. Life is
        /// restored to 70, and speed is raised to 0.05 plus up to 0.0001 per millisecond.
        /// </summary>
        public void ReSpawn(Mothership mothership, Vector3 position,Vector3 destination, float angle, float dist)
        {
            this.mothership = mothership;
            Angle = angle;
            Dist = dist;
            Speed = 0.05f + (float)(m_Manager.random.NextDouble() / 10000);
            IsActive = true;
            IsAlive = true;
            Destination = destination;
            Position = position;
            Waypoints.Clear();
            ActWaypoint = 0;
            Waypoints.Add(position+new Vector3(50,50,50));
            Waypoints.Add(Waypoints[Waypoints.Count - 1] + Vector3.Forward * 50);
            Waypoints.Add(Waypoints[Waypoints.Count - 1] + Vector3.Forward * 50+Vector3.Left*10);
            Waypoints.Add(destination);
            Life = 70;

            
        }

        /// <summary>
        /// Fires one pooled shot from 0.5 units ahead along ForwardVector, heading along Atan2 of
        /// the 2D direction. If all ten shots are in flight, no shot leaves, but the sound check
        /// and the cooldown still run. The sound plays only when the player is within 20 units.
        /// </summary>
        public void Shoot(Vector2 Direction)
        {
            if (CanShoot)
            {
                if (retiredshots.Count > 0)
                {
                    retiredshots[0].Reset(Position + Vector3.Normalize(ForwardVector) * 0.5f, (float)Math.Atan2(Direction.Y, Direction.X));
                    shots.Add(retiredshots[0]);
                    retiredshots.RemoveAt(0);
                }

                if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                {
                    m_Manager.m_Engine.PlaySound(19, 0.25f);
                }
                CanShoot = false;
                // Update lowers ShootTimer by 0.01 per millisecond, so 12 gives a cooldown of 1200
                // ms.
                ShootTimer = 12;
            }
        }

        /// <summary>
        /// Tests only box 0, the centre box. It returns 99999 when that box touches a player box
        /// from index 1 upward, and this is checked first, so the player wins over any other hit.
        /// It returns -1 after an active station portal has teleported the fighter, and otherwise
        /// the GameObjects index of the first responding object whose boxes it touches, or -1 when
        /// nothing is touched.
        /// </summary>
        int DetailCollision()
        {
                            for (int j = 1; j < m_Manager.m_Engine.player.CollisionRects.Count; j++)
                {
                    if (CollisionRects[0].Intersects(m_Manager.m_Engine.player.CollisionRects[j]))
                    {
                        return 99999;
                    }
                }

            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                if (m_Manager.GameObjects[i] != this && m_Manager.GameObjects[i].CollisionResponse)
                {
                    // An active portal whose PortalRect touches box 0 teleports the fighter and
                    // ends the test with -1, so no bounce follows. Otherwise the portal's ordinary
                    // boxes are tested like any other object's.
                    if (m_Manager.GameObjects[i] is StationPortal)
                    {
                        if ((m_Manager.GameObjects[i] as StationPortal).IsActive)
                        {                       
                                if (CollisionRects[0].Intersects((m_Manager.GameObjects[i] as StationPortal).PortalRect))
                                {
                                    (m_Manager.GameObjects[i] as StationPortal).TeleportObject(this);
                                    return -1;
                                }
                        }
                    }
                    for (int j = 0; j < m_Manager.GameObjects[i].CollisionRects.Count; j++)
                    {
                        if (CollisionRects[0].Intersects(m_Manager.GameObjects[i].CollisionRects[j]))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// A cheap pre-test, so DetailCollision runs only when box 0 touches some object's merged
        /// CompleteBoundingBox or the player's first box. Other objects are checked only while
        /// Velocity or ShockVelocity is nonzero, but the player is checked even when the fighter is
        /// still.
        /// </summary>
        bool BroadCollision()
        {
            if ((Velocity != Vector3.Zero) || (ShockVelocity != Vector3.Zero))
            {
                for (int i = 0; i < m_Manager.GameObjects.Count; i++)
                {
                    // Skip ourselves and objects without collision response
                    if (m_Manager.GameObjects[i] != this && m_Manager.GameObjects[i].CollisionResponse)
                    {
                        if (CollisionRects[0].Intersects(m_Manager.GameObjects[i].CompleteBoundingBox))
                        {
                            return true;
                        }
                    }
                }
            }

            if(CollisionRects[0].Intersects(m_Manager.m_Engine.player.CollisionRects[0]))
            {
                return true;
            }

            return false;
        }
        public override void Update(GameTime gameTime)
        {
            // Whole milliseconds of the frame. Speeds, lerps and the cooldown below all scale by
            // it, but the TurnToFace step stays a fixed 0.025 radians per call.
            int ms = gameTime.ElapsedGameTime.Milliseconds;

            // Update each lasershot and test whether they are still on
            // or have gone off-screen
            for (int i = shots.Count - 1; i >= 0; i--)
            {     
                // Walking backward keeps indices valid while RemoveAt drops finished shots. This
                // loop runs before the IsAlive test, so shots already fired keep flying after the
                // fighter dies.
                shots[i].Update(gameTime);
                if (!shots[i].IsActive)
                {
                    retiredshots.Add(shots[i]);
                    shots.RemoveAt(i);
                }
            }

            if (IsAlive)
            {
                //cooldown for the guns
                if (ShootTimer > 0)
                {
                    ShootTimer -= 0.01f * ms;
                    if (ShootTimer <= 0)
                    {
                        ShootTimer = 0;
                        CanShoot = true;
                    }
                }
                

                // The position of the current waypoint
                Vector3 ActWP = Waypoints[ActWaypoint];
                ShipRotation = TurnToFace(Position, ActWP, ShipRotation, 0.025f);
                Vector3 dir = Vector3.Normalize(ActWP - Position);
                float dist;
                //While far off the z-plane the fighter moves straight toward the current waypoint.
                //Near the plane it turns toward the waypoint and flies forward.
                Vector3.Distance(ref Position, ref ActWP, out dist);
                if (Math.Abs(Position.Z) > 2)
                {
                    Velocity = dir * Speed;
                    // Beyond 15 units the fighter moves at Speed. Closer in, it eases toward the
                    // waypoint by 0.1% of the gap per millisecond, about 1.6% per 16 ms frame, so
                    // it slows as it arrives.
                    if (dist>15)
                        Position += Velocity * ms;
                    else
                        Position=Vector3.Lerp(Position, ActWP, 0.001f*ms);
                }
                else
                {
                    // Only the Z snap below 0.3 depends on this test. The lines after it run on
                    // every near-plane frame, moving in XY along ShipRotation and easing Z toward
                    // 0 by 0.05% per millisecond.
                    if (Math.Abs(Position.Z) < 0.3f)
                        Position.Z = 0;
                        Velocity = new Vector3((float)Math.Cos(ShipRotation), (float)Math.Sin(ShipRotation), 0) * Speed;
                        Position.X += Velocity.X * ms;
                        Position.Y += Velocity.Y * ms;
                        Position.Z = MathHelper.Lerp(Position.Z, 0, 0.0005f * ms);
                }

                // The forward vector is recomputed after moving, so the boxes and the muzzle
                // follow the waypoint direction rather than the heading.
                ForwardVector = ActWP - Position;
                ForwardVector = Vector3.Normalize(ForwardVector);

                RotationForwardVector = Vector3.Lerp(RotationForwardVector, ForwardVector, 0.0003f * ms);

                //If this fighters releases to be near the waypoint actualize point counter
                //If the actual waypoint reaches the last waypoint generate new waypoints

                if (Vector3.Distance(Position, ActWP) < 2.3f)
                {
                    // Within 2.3 units the next path point is taken. At the last point the state
                    // steps once: retreating to searching, searching to attacking, attacking to
                    // retreating, evading to changing position. Changing position has no step here
                    // and is handled by its branch below.
                    if (ActWaypoint < Waypoints.Count - 1)
                    {
                        ActWaypoint++;
                    }
                    else
                    {
                        // Speed drops to 0.004 units per millisecond once the first path is used
                        // up, and stays there while the fighter circles.
                        Speed = 0.004f;
                        if (State == FighterState.fsRetreating)
                        {
                            State = FighterState.fsSearchNewAttackPosition;
                        }
                        else if (State == FighterState.fsSearchNewAttackPosition)
                        {
                            State = FighterState.fsAttacking;
                        }
                        else if (State == FighterState.fsAttacking)
                        {
                            State = FighterState.fsRetreating;
                        }
                        else if (State == FighterState.fsEvading)
                        {
                            State = FighterState.fsChangePosition;
                        }

                        // Each circle branch appends one point rather than replacing the list.
                        // ActWaypoint therefore sits below the last index and moves to the new
                        // point on a following Update while the fighter is still within 2.3 units.
                        // The early return skips shooting, shock damping and collision for this
                        // frame.
                        if (State == FighterState.fsRetreating)
                        {
                            // The radius is 42 to 52 around (30, -30, 0). Retreating steps Angle
                            // by 0.1 radians, a short hop along the circle.
                            float Radius = 42 + (float)m_Manager.random.NextDouble() * 10;
                            Angle += 0.1f;
                            Waypoints.Add(new Vector3(30 + (float)Math.Cos(Angle) * Radius, -30 + (float)Math.Sin(Angle) * Radius, 0));
                            return;
                        }
                        else if (State == FighterState.fsSearchNewAttackPosition)
                        {
                            float Radius = 42 + (float)m_Manager.random.NextDouble() * 10;
                            // Searching steps Angle by 0.5 to 1.0 radians, a longer move around
                            // the circle.
                            Angle += (0.5f + (float)m_Manager.random.NextDouble() * 0.5f);
                            Waypoints.Add(new Vector3(30 + (float)Math.Cos(Angle) * Radius, -30 + (float)Math.Sin(Angle) * Radius, 0));
                            return;
                        }
                        else if (State == FighterState.fsChangePosition)
                        {
                            float Radius = 42 + (float)m_Manager.random.NextDouble() * 10;
                            Angle += (0.5f + (float)m_Manager.random.NextDouble() * 0.5f);
                            Waypoints.Add(new Vector3(30 + (float)Math.Cos(Angle) * Radius, -30 + (float)Math.Sin(Angle) * Radius, 0));
                            // Changing position leads straight into searching, so after evading
                            // the cycle resumes as search, attack, retreat.
                            State = FighterState.fsSearchNewAttackPosition;
                            return;
                        }
                        else if (State == FighterState.fsAttacking)
                        {
                            // Attacking casts a ray in the plane from the fighter toward Angle
                            // plus π. It finds the nearest hit on objects that are not fighters,
                            // gems, spawn portals or pickups, and a station portal's PortalRect
                            // counts as well.
                            LookAroundRay.Position = Position;
                            float angle = Angle + MathHelper.Pi;

                            LookAroundRay.Direction = Vector3.Normalize(new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0));
                            float rayDist = 0;
                            float mdist = 100000;
                            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
                            {
                                if (!(m_Manager.GameObjects[i] is Fighter) && !(m_Manager.GameObjects[i] is Gem) && !(m_Manager.GameObjects[i] is SpawnPortal) && !(m_Manager.GameObjects[i] is Pickup))
                                {
                                    for (int j = 0; j < m_Manager.GameObjects[i].CollisionRects.Count; j++)
                                    {
                                        BoundingBox bb = m_Manager.GameObjects[i].CollisionRects[j];
                                        float? intersection;
                                        LookAroundRay.Intersects(ref bb, out intersection);
                                        if (intersection != null)
                                        {
                                            if (Math.Abs((float)intersection) < mdist)
                                            {
                                                mdist = Math.Abs((float)intersection);
                                                // The break leaves this object's box loop after the
                                                // first closer hit, so its remaining boxes are not
                                                // tested.
                                                break;
                                            }
                                        }

                                    }
                                    if (m_Manager.GameObjects[i] is StationPortal)
                                    {
                                        BoundingBox bb = (m_Manager.GameObjects[i] as StationPortal).PortalRect;
                                        float? intersection;
                                        LookAroundRay.Intersects(ref bb, out intersection);
                                        if (intersection != null)
                                        {
                                            if (intersection < mdist)
                                            {
                                                mdist = (float)intersection;
                                            }

                                        }
                                    }

                                }
                            }

                            // mdist starts at 100000, so a value below 1000 means something was
                            // hit. The path is then replaced by one point 9 units short of the
                            // hit, so a hit at 30 units puts it 21 units ahead. With no hit, the
                            // state becomes changing position, and the next Update at this
                            // waypoint picks a new circle point.
                            if (mdist < 1000)
                            {
                                rayDist = mdist - 9;
                                Dist = rayDist;
                                Waypoints.Clear();
                                ActWaypoint = 0;
                                Waypoints.Add(Position + new Vector3(LookAroundRay.Direction.X * rayDist, LookAroundRay.Direction.Y * rayDist, 0));
                            }
                            else
                            {
                                State = FighterState.fsChangePosition;
                            }
                            return;
                        }

                    }
                }

                // Shoot is called every attacking frame, but its cooldown limits firing to one
                // shot per 1200 ms, aimed along Angle plus π like the ray.
                if (State == FighterState.fsAttacking)
                {
                    Shoot(new Vector2((float)Math.Cos(Angle + MathHelper.Pi), (float)Math.Sin(Angle + MathHelper.Pi)));
                }

                // damp the shock velocity
                ShockVelocity=Vector3.Lerp(ShockVelocity,Vector3.Zero,0.003f*ms);

                 // Boxes 1 and 2 sit 0.5 units ahead of and behind the centre along the waypoint
                 // direction. CompleteBoundingBox merges all three for the broad test.
                 Vector3 DirVec = Vector3.Normalize(ForwardVector);

                CollisionRects[0] = new BoundingBox(Position - BoundingBoxVolume, Position + BoundingBoxVolume);
                CollisionRects[1] = new BoundingBox(Position +DirVec*0.5f- BoundingBoxVolume, Position + DirVec * 0.5f + BoundingBoxVolume);
                CollisionRects[2] = new BoundingBox(Position - DirVec * 0.5f- BoundingBoxVolume, Position - DirVec * 0.5f + BoundingBoxVolume);

                CompleteBoundingBox = BoundingBox.CreateMerged(CollisionRects[0], CollisionRects[1]);
                CompleteBoundingBox = BoundingBox.CreateMerged(CompleteBoundingBox, CollisionRects[2]);

                if (BroadCollision())
                {
                    int hitIndex = DetailCollision();
                    // Any other object is bounced off by reversing Velocity and the shock.
                    // Touching the player (99999) destroys the fighter.
                    if (hitIndex >= 0)
                    {
                       if (hitIndex < 99999)
                        {
                            // Reversing both velocities and stepping once by the frame time moves
                            // the fighter back along the way it came. The shock is then cleared so
                            // it does not carry on.
                            Velocity *= -1;
                            ShockVelocity *= -1;
                            Position += (Velocity+ShockVelocity) * ms;
                            ShockVelocity = Vector3.Zero;
                        }
                       else
                       {
                           Die();
                           m_Manager.m_Engine.Particles.AddAnimParticle(1, (Position + Vector3.Backward * 0.1f), 0, 0, 200, 0, 4);
                           IsAlive = false;
                       }
                       
                    }
                }
            }
        }
        /// <summary>
        /// Turns currentAngle toward the XY direction of faceThis by at most turnSpeed radians,
        /// taking the short way round through WrapAngle. Example: with currentAngle 3.1 and a
        /// target of -3.1, the wrapped difference is about 0.083 rather than -6.2. A turnSpeed of
        /// 0.025 then returns 3.125.
        /// </summary>
        static float TurnToFace(Vector3 position, Vector3 faceThis, float currentAngle, float turnSpeed)
        {
            // consider the position of the target relative to us
            float x = faceThis.X - position.X;
            float y = faceThis.Y - position.Y;

            // find the absolute angle toward that target
            float targetAngle = (float)Math.Atan2(y, x);

            // find the difference between our current angle and that target angle
            float relativeAngle = MathHelper.WrapAngle((targetAngle - currentAngle));

            // the turn speed is how many radians we want to turn this frame
            turnSpeed = MathHelper.Clamp(relativeAngle, -turnSpeed, turnSpeed);

            // return the new angle, after we've turned toward the target by no more than turnSpeed
            return MathHelper.WrapAngle((currentAngle + turnSpeed));
        }

        /// <summary>
        /// Replaces the X and Y of the shock push with a vector of length strength at angle,
        /// leaving Z unchanged; Update then damps it by 0.3% per millisecond.
        /// </summary>
        public void AddShockVelocity(float angle, float strength)
        {
            ShockVelocity.X = ((float)Math.Cos(angle)) * strength;
            ShockVelocity.Y = ((float)Math.Sin(angle)) * strength;
        }

        /// <summary>
        /// The blast reaches 3.5 units. Push strength is (3.5 - dist) × 0.002, and damage falls
        /// linearly from 25 at the centre for the player and 150 for mines. A mine 1.75 units away
        /// therefore loses 75.
        /// </summary>
        public override void Die()
        {
            base.Die();

            float dist = Vector3.Distance(Position, m_Manager.m_Engine.player.Position);
            if (dist < 3.5f)
            {
                // Atan2 of fighter minus player gives the direction from player to fighter, so
                // adding π pushes the player away from the blast.
                m_Manager.m_Engine.player.AddShockVelocity((float)Math.Atan2(Position.Y - m_Manager.m_Engine.player.Position.Y, Position.X - m_Manager.m_Engine.player.Position.X) + MathHelper.Pi, (3.5f - dist) * 0.002f);
                m_Manager.m_Engine.player.DrainLife((3.5f - dist) / 3.5f * 25);
            }

            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                if (m_Manager.GameObjects[i] is Mine)
                {
                    if (m_Manager.GameObjects[i] != this)
                    {
                        dist = Vector3.Distance(Position, m_Manager.GameObjects[i].Position);
                        if (dist < 3.5f)
                        {
                            (m_Manager.GameObjects[i] as Mine).AddShockVelocity((float)Math.Atan2(Position.Y - m_Manager.GameObjects[i].Position.Y, Position.X - m_Manager.GameObjects[i].Position.X) + MathHelper.Pi, (3.5f - dist) * 0.002f);
                            m_Manager.GameObjects[i].DrainLife((3.5f - dist) / 3.5f * 150);
                        }
                    }
                }
            }
            // The score particles worth 50, the shock effect, two animated particles and three
            // debris pieces (two of kind 0, one of kind 1) appear at any distance. Sound and
            // speech need the player within 20 units.
            m_Manager.m_Engine.AddScoreParticleEmitter(Position, 50);

            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
            {
                // Next(3) picks one of sound indices 4, 5 or 6.
                m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1);
            }

            m_Manager.m_Engine.StartShockEffect(Position, 0.4f, 0.002f);
            m_Manager.m_Engine.Particles.AddAnimParticle(1, (Position + Vector3.Backward * (0.6f+m_Manager.random.Next(100)/1000f)), (float)m_Manager.random.Next(100), 0, 100, 0, 10);
            m_Manager.m_Engine.Particles.AddAnimParticle(2, (Position + Vector3.Backward * (0.7f + m_Manager.random.Next(100) / 1000f)), (float)m_Manager.random.Next(100), 0, 100, 0, 16);
            m_Manager.CreateFighterDebris(Position, 0);
            m_Manager.CreateFighterDebris(Position, 0);
            m_Manager.CreateFighterDebris(Position, 1);

            if (Microsoft.Xna.Framework.Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
            {
                m_Manager.m_Engine.player.PlaySpeech(40 + m_Manager.random.Next(8), 1, false);
            }
        }

        /// <summary>
        /// Shots are drawn separately from Draw, so the caller decides when they render relative to
        /// the models.
        /// </summary>
        public void DrawShots()
        {
            for (int i = 0; i < shots.Count; i++)
            {
                shots[i].Draw();
            }
        }
        /// <summary>
        /// Builds the world matrix from a quarter turn about Y, then ShipRotation plus π about Z,
        /// then the position. It sets the shader parameters once and draws the corpse and then the
        /// wings with that same matrix, so both parts move together.
        /// </summary>
        public override void Draw(Effect effect)
        {
            // The model is oriented only by ShipRotation.
            float angle = (float)Math.Atan2(m_Manager.m_Engine.player.Position.Y - Position.Y, m_Manager.m_Engine.player.Position.X - Position.X) + MathHelper.Pi;
            Vector3 tarvec = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0);
            // RotationDir eases 1% per call toward the unit direction pointing from the player to
            // the fighter.
            RotationDir = Vector3.Lerp(RotationDir, tarvec, 0.01f);
            m_WorldMatrix = Matrix.CreateRotationY(MathHelper.PiOver2) *Matrix.CreateRotationZ(ShipRotation+MathHelper.Pi) * Matrix.CreateTranslation( Position);

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View *
                m_Manager.Cam.Projection);

            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());


            // Each pass of the current technique is applied, and then every mesh part is drawn
            // from its own vertex and index buffers.
            for (int u = 0; u < effect.CurrentTechnique.Passes.Count; u++)
            {
                effect.CurrentTechnique.Passes[u].Apply();

                // Draw the 3D model of the fighter's corpse
                for (int i = 0; i < m_Model.Meshes.Count; i++)
                {
                    for (int j = 0; j < m_Model.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[i].MeshParts[j].VertexBuffer);

                        m_Manager.Graphics.Indices = m_Model.Meshes[i].MeshParts[j].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_Model.Meshes[i].MeshParts[j].VertexOffset, 0,
                                                                 m_Model.Meshes[i].MeshParts[j].NumVertices, m_Model.Meshes[i].MeshParts[j].StartIndex,
                                                                 m_Model.Meshes[i].MeshParts[j].PrimitiveCount);
                    }
                }
            }



            // The wings repeat the same loop with their own model, under the parameters already
            // set.
            for (int u = 0; u < effect.CurrentTechnique.Passes.Count; u++)
            {
                effect.CurrentTechnique.Passes[u].Apply();

                // Draw the 3D model of the fighter's wings
                for (int i = 0; i < m_WingsModel.Meshes.Count; i++)
                {
                    for (int j = 0; j < m_WingsModel.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_WingsModel.Meshes[i].MeshParts[j].VertexBuffer);

                        m_Manager.Graphics.Indices = m_WingsModel.Meshes[i].MeshParts[j].IndexBuffer;

                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, m_WingsModel.Meshes[i].MeshParts[j].VertexOffset, 0,
                                                                 m_WingsModel.Meshes[i].MeshParts[j].NumVertices, m_WingsModel.Meshes[i].MeshParts[j].StartIndex,
                                                                 m_WingsModel.Meshes[i].MeshParts[j].PrimitiveCount);
                    }
                }
            }

        }
    }
}
