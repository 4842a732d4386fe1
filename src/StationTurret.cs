/*
 * Runs a wall-mounted laser turret: a fixed joint model plus a cannon that aims and fires at
 * Fighter objects while a timed activation lasts. Activate starts the countdown, and Update ticks
 * it down, aims the cannon, fires pooled shots and recycles spent ones. The owner calls DrawShots
 * and DrawActiveTime separately from Draw. Turret life is mirrored into the engine's shared
 * StationStatus total, which is added to on construction and reduced by DrawLife.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace GemChase
{
    public class StationTurret : GameObject
    {
        Vector3 CannonPosition = Vector3.Zero;
        Vector3 TimerPosition = Vector3.Zero;
        /// <summary>
        /// Live shots; shots and retiredshots together form a fixed pool of ten Lasershot objects
        /// that move back and forth without new allocation.
        /// </summary>
        List<Lasershot> shots = new List<Lasershot>();
        List<Lasershot> retiredshots = new List<Lasershot>();

        Texture2D m_NormalMap;
        Model m_CannonModel;

        float NextParticleTimer = 0;
        float ZRotation;
        /// <summary>
        /// CannonRotation eases toward DestCannonRotation each frame; both are angles relative to
        /// the mount's ZRotation.
        /// </summary>
        float CannonRotation = 0, DestCannonRotation=0;
        /// <summary>
        /// Recoil phase in radians; Shoot sets it to Pi and Update decays it to zero.
        /// </summary>
        float ShootShock = 0;

        bool IsActive = false;

        internal int TriggerID;

        /// <summary>
        /// ActivityTimer counts in tenths of a second; Activate loads it from ActiveTime and
        /// DrawActiveTime shows its integer part.
        /// </summary>
        float ActiveTime = 0;
        float ActivityTimer = 0;
        float ShootTimer = 0;
        float IdleRotation = 0;


        public StationTurret(GameObjectManager manager, Model modelcannon, Model modeljoint, Texture2D colormap, Texture2D normalmap, Vector3 position, int TriggerID, int ActiveTime, float ZRotation)
            : base(manager, modeljoint, colormap, position)
        {
            HasNormalMap = true;
            m_CannonModel = modelcannon;
            m_NormalMap = normalmap;
            this.ActiveTime = ActiveTime;
            for (int i = 0; i < 10; i++)
            {
                retiredshots.Add(new Lasershot(m_Manager.m_Engine, this, Color.White, Vector3.Zero, m_Manager.m_Engine.EnemyLaserTex, 0, 1.0f));
            }
            this.TriggerID = TriggerID;
            this.ZRotation = ZRotation;
            // ZRotation is matched exactly against the four right angles; any other value leaves
            // CannonPosition and TimerPosition at zero and adds no collision box. Each case nudges
            // Position half a unit toward the wall and places the cannon 1.9 units out along the
            // facing direction.
            if (ZRotation == 0)
            { 
                Position.Y -= 0.5f; 
                CannonPosition = Position + Vector3.Up * 1.9f + Vector3.Left*0.5f;
                TimerPosition = Position + Vector3.Up*0.4f + Vector3.Right * 0.1f;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
            }
            if (ZRotation == -MathHelper.PiOver2)
            {
                Position.X -= 0.5f; 
                CannonPosition = Position + Vector3.Right * 1.9f + Vector3.Up * 0.5f;
                TimerPosition = Position + Vector3.Right * 0.4f + Vector3.Down * 0.1f;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
            }
            if (ZRotation == MathHelper.Pi)
            {
                Position.Y += 0.5f; 
                CannonPosition = Position + Vector3.Down * 1.9f + Vector3.Right * 0.5f;
                TimerPosition = Position + Vector3.Down * 0.4f + Vector3.Right * 0.1f;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
            }
            if (ZRotation == MathHelper.PiOver2)
            {
                Position.X += 0.5f; 
                CannonPosition = Position + Vector3.Left * 1.9f + Vector3.Down * 0.5f;
                TimerPosition = Position + Vector3.Left * 0.4f + Vector3.Down * 0.0f;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
            }
            // The same 100 life is added to the engine's station total, so DrainLife can later
            // subtract this turret's share.
            Life = 100;
            m_Manager.m_Engine.StationStatus += Life;
        
        }

        public void Activate()
        {
            // Update subtracts 0.01 per millisecond, so ActiveTime 5 gives 50 units, which last
            // 5000 ms.
            ActivityTimer = ActiveTime*10;
            IsActive = true;
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                m_Manager.m_Engine.PlaySound(23, 1);
        }

        void Shoot()
        {
            // ShootTimer is a cooldown of 3 units, or 300 ms at Update's rate; it is rearmed even
            // when the pool is empty, so a pool miss also waits out the cooldown.
            if (ShootTimer > 0) return;
            if (retiredshots.Count > 0)
            { 
                Vector3 shotpos = Vector3.Zero;
                // Spawns the shot 3.5 units from the cannon pivot along the world firing angle
                // ZRotation + CannonRotation, roughly at the barrel tip.
                shotpos.X = CannonPosition.X + (float)Math.Cos(ZRotation + CannonRotation) * 3.5f;
                shotpos.Y = CannonPosition.Y + (float)Math.Sin(ZRotation + CannonRotation) * 3.5f;
                retiredshots[0].Reset(shotpos, ZRotation + CannonRotation);
                shots.Add(retiredshots[0]);
                retiredshots.RemoveAt(0);

                if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                    m_Manager.m_Engine.PlaySound(19, 0.25f);
                ShootShock = MathHelper.Pi;
            }
            ShootTimer = 3;
        }

        public void DrawShots()
        { 
            for(int i = 0; i<shots.Count; i++)
                shots[i].Draw();

        }

        public override void Update(GameTime gameTime)
        {
            // Only the milliseconds component of the frame time is used, and all the timers below
            // scale by 0.01 of it.
            float delta = gameTime.ElapsedGameTime.Milliseconds;
            // Walks backwards so RemoveAt does not skip the next shot; inactive shots return to
            // the pool.
            for (int i = shots.Count - 1; i >= 0; i--)
            { 
                shots[i].Update(gameTime);
                if (!shots[i].IsActive)
                { 
                    retiredshots.Add(shots[i]);
                    shots.RemoveAt(i);
                }
            }
            if (ActivityTimer > 0)
            {
                ActivityTimer -= 0.01f * delta;
                if (ActivityTimer <= 0)
                {
                    IsActive = false;
                    ActivityTimer=0;
                    if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
                        m_Manager.m_Engine.PlaySound(22, 1);
                }
            }
            if (ShootShock > 0)
            {
                ShootShock -= 0.01f * delta;
                if (ShootShock < 0) ShootShock = 0;
            }
            if (!IsAlive)
            { 
                // A destroyed turret keeps smouldering: every 300–700 ms it has a one-in-three
                // chance of emitting an animated particle just in front of it.
                NextParticleTimer-=0.01f * delta;
                if (NextParticleTimer <= 0)
                {
                    if (m_Manager.random.Next(3) == 1)
                        m_Manager.m_Engine.Particles.AddAnimParticle(m_Manager.random.Next(3), Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 3);
                    NextParticleTimer = 3 + (float)m_Manager.random.NextDouble() * 4;
                }
            }
            else
            {
                if (ShootTimer > 0) ShootTimer -= 0.01f * delta;
                // Eases the cannon by a fraction of the remaining angle per frame, e.g. 0.16 of it
                // on a 16 ms frame; this runs even while inactive.
                CannonRotation = MathHelper.Lerp(CannonRotation, DestCannonRotation, 0.01f * delta);
                bool found = false;
                if (IsActive)
                { 
                // Takes the first Fighter, scanning from the end of the list, that is within 20
                // units and inside the mount's front half-plane; fighters behind the wall are
                // skipped and scanning continues.
                for (int i = m_Manager.GameObjects.Count - 1; i >= 0; i--)
                {
                    if (m_Manager.GameObjects[i] is Fighter && Vector3.Distance(m_Manager.GameObjects[i].Position, CannonPosition) < 20)
                    {
                        // Atan2 of cannon minus target gives the direction from target to cannon;
                        // adding Pi flips it toward the target, and subtracting ZRotation makes it
                        // local to the mount.
                        float targetAngle = (float)Math.Atan2(CannonPosition.Y - m_Manager.GameObjects[i].Position.Y, CannonPosition.X - m_Manager.GameObjects[i].Position.X);
                        DestCannonRotation = MathHelper.Pi - ZRotation + targetAngle;
                        DestCannonRotation = MathHelper.WrapAngle(DestCannonRotation);
                        if (DestCannonRotation < MathHelper.Pi && DestCannonRotation > 0)
                        { found = true; break; }
                    }
                }
                if (found)
                {   
                    // Fires only once the eased rotation is within 0.2 rad of the target angle, so
                    // a fresh target is not shot at before the cannon swings onto it.
                    if (MathHelper.Distance(CannonRotation, DestCannonRotation) < 0.2)
                        Shoot();
                }
                else
                {
                    // With no target, the cannon sweeps between about Pi/2 − 1 and Pi/2 + 1 rad;
                    // IdleRotation advances per frame, not per millisecond.
                    IdleRotation += 0.01f;
                    DestCannonRotation = MathHelper.PiOver2 + (float)Math.Sin(IdleRotation);
                }
                }

            }

        }

        public override void DrainLife(float amount)
        {
            // Removes no more than the life still remaining, e.g. Life 30 hit for 50 lowers
            // StationStatus by 30, and a turret already at or below zero lowers it by nothing.
            m_Manager.m_Engine.StationStatus -= MathHelper.Min(amount, MathHelper.Max(Life, 0));
            base.DrainLife(amount);
        }

        public override void Die()
        {
            base.Die();
            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.6f, m_Manager.random.Next(100), 0, 100, 0, 3 + (float)(m_Manager.m_Engine.random.NextDouble() * 4));
            // Next(8) spawns between zero and seven debris pieces.
            for (int i = 0, count = m_Manager.random.Next(8); i < count; i++)
            {
                m_Manager.CreateStationDebris(Position);
            }
        }

        public void DrawActiveTime(SpriteBatch spritebatch)
        {
            if (ActivityTimer > 0)
            {
                // Half the text size, subtracted later, centres the countdown on TimerPosition
                // projected to screen space.
                Vector2 size = m_Manager.m_Engine.scoreFont.MeasureString(((int)ActivityTimer).ToString()) / 2;
                Vector3 position = m_Manager.m_Engine.GraphicsDevice.Viewport.Project(TimerPosition,
                    m_Manager.m_Engine.cam.Projection,
                    m_Manager.m_Engine.cam.View,
                    Matrix.Identity);
                // SpriteBatch Begin/End changes device blend, depth and rasterizer state, so they
                // are saved and restored so that later 3D drawing is unaffected.
                BlendState blendstate = m_Manager.m_Engine.GraphicsDevice.BlendState;
                DepthStencilState depthstate = m_Manager.m_Engine.GraphicsDevice.DepthStencilState;
                RasterizerState rasterizerstate = m_Manager.m_Engine.GraphicsDevice.RasterizerState;
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spritebatch.DrawString(m_Manager.m_Engine.scoreFont, ((int)ActivityTimer).ToString(), new Vector2(position.X, position.Y) - size, new Color(255, 155, 155, 220));
                spritebatch.End();
                m_Manager.m_Engine.GraphicsDevice.BlendState = blendstate;
                m_Manager.m_Engine.GraphicsDevice.DepthStencilState = depthstate;
                m_Manager.m_Engine.GraphicsDevice.RasterizerState = rasterizerstate;
            }
        }

        public override void Draw(Effect effect)
        {
            // The joint is drawn first with the mount rotation; the colour map, normal map, colour
            // and light set here stay bound for the cannon pass below.
            m_WorldMatrix = Matrix.CreateRotationZ(ZRotation) * Matrix.CreateTranslation(Position);
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);
            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());
            effect.Parameters["vecLightDir"].SetValue(m_Manager.LightPosition);

            for (int p = 0; p < effect.CurrentTechnique.Passes.Count; p++)
            {
                effect.CurrentTechnique.Passes[p].Apply();

                for (int i = 0; i < m_Model.Meshes.Count; i++)
                {
                    for (int j = 0; j < m_Model.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[i].MeshParts[j].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[i].MeshParts[j].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_Model.Meshes[i].MeshParts[j].VertexOffset, 0,
                           m_Model.Meshes[i].MeshParts[j].NumVertices,
                           m_Model.Meshes[i].MeshParts[j].StartIndex,
                           m_Model.Meshes[i].MeshParts[j].PrimitiveCount);
                    }
                }
            }
            // Recoil moves the cannon along its local Left by sin(ShootShock)*0.5, rising from 0
            // to 0.5 and back as ShootShock decays from Pi. It is then rotated by the mount angle
            // and CannonRotation, matching the angle Shoot uses, and placed at CannonPosition.
            m_WorldMatrix = Matrix.CreateTranslation(Vector3.Left * ((float)Math.Sin(ShootShock) * 0.5f)) * Matrix.CreateRotationZ(ZRotation) * Matrix.CreateRotationZ(CannonRotation) * Matrix.CreateTranslation(CannonPosition);
            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);

            for (int p = 0; p < effect.CurrentTechnique.Passes.Count; p++)
            {
                effect.CurrentTechnique.Passes[p].Apply();

                for (int i = 0; i < m_CannonModel.Meshes.Count; i++)
                {
                    for (int j = 0; j < m_CannonModel.Meshes[i].MeshParts.Count; j++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_CannonModel.Meshes[i].MeshParts[j].VertexBuffer);
                        m_Manager.Graphics.Indices = m_CannonModel.Meshes[i].MeshParts[j].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                            m_CannonModel.Meshes[i].MeshParts[j].VertexOffset, 0,
                           m_CannonModel.Meshes[i].MeshParts[j].NumVertices,
                           m_CannonModel.Meshes[i].MeshParts[j].StartIndex,
                           m_CannonModel.Meshes[i].MeshParts[j].PrimitiveCount);
                    }
                }
            }

        }

    }
    
}
