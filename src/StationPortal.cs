/*
 * Turns a map tile into a linked portal that moves objects between paired portals. Each portal is
 * drawn twice: once as a normal-mapped model through a caller-supplied shader in Draw, and once
 * through its own BasicEffect in DrawPortalEffect, which draws an animated portal quad and an
 * optional flash quad. TeleportObject on an active portal searches the manager's objects for every
 * portal whose PortalID equals this portal's PortsToPortalID and calls FetchObject on each one.
 * FetchObject moves the object to the target's centre, starts a flash and deactivates the target
 * for a short time. Update advances the fade, flash and animation counters by elapsed
 * milliseconds, and Quad turns those frame numbers into texture cells of an 8x8 sprite sheet. The
 * portal's Life is added to the engine's StationStatus when it is built, and DrainLife subtracts
 * from that total.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace GemChase
{
    public class StationPortal : GameObject
    {
        Texture2D m_NormalMap;

        /// <summary>
        /// Frame counter for the portal quad. It gains 0.04 per millisecond and wraps to 0 above
        /// 63, so one pass through all 64 sheet cells takes about 1600 ms.
        /// </summary>
        float AnimFrame;
        Texture2D portaltexture;
        /// <summary>
        /// Opacity of the portal quad, kept between 0 and 1. It changes by 0.001 per millisecond,
        /// so a full fade in or out takes about 1000 ms.
        /// </summary>
        float portalAlpha;
        Quad portalquad;
        Quad flashquad;
        /// <summary>
        /// Region where the portal surface stands, set only for the two portal tile kinds. It is
        /// 0.2 thick in X and 1 deep in Z, matching the plane of portalquad.
        /// </summary>
        internal BoundingBox PortalRect;
        /// <summary>
        /// Rotation about Z that Draw applies to the model; Portal2 uses Pi, which turns the model
        /// upside down.
        /// </summary>
        float ZRotation;

        VertexDeclaration quadVertexDecl;
        BasicEffect quadEffect;

        /// <summary>
        /// Remaining inactive time. It is set to 30 and lowered by 0.01 per millisecond, so a
        /// portal stays inactive for about 3000 ms.
        /// </summary>
        float InactivityTimer;
        float FlashAlpha;
        /// <summary>
        /// Flash frame from 0 to 63 while a flash plays; -1 means no flash is shown.
        /// </summary>
        float FlashAnimFrame;

        Texture2D flashtexture;

        /// <summary>
        /// Map tile type; only Portal1 and Portal2 get collision boxes, a portal region and a
        /// portal quad.
        /// </summary>
        byte kind;
        internal int PortalID;
        /// <summary>
        /// PortalID of the destination portal searched for by TeleportObject.
        /// </summary>
        int PortsToPortalID;

        /// <summary>
        /// While false, TeleportObject returns at once; Update sets it back to true when
        /// InactivityTimer runs out.
        /// </summary>
        internal bool IsActive = true;
        
        public StationPortal(GameObjectManager manager, byte tiletype, Model model, Texture2D colormap, Texture2D normalmap, Texture2D portaltex, Texture2D flashtex, Vector3 position, int portalid, int portstoid)
            : base(manager, model, colormap, position)
        {
            kind = tiletype;
            m_NormalMap = normalmap;

            PortalID = portalid;
            PortsToPortalID = portstoid;

            // Portal1 stands upward. It gets a unit cube at its base and a small cap box 5.9 above
            // it, the portal region runs from 0.6 to 5.6 above Position, and the 5x5 quad is
            // centred 3 above. With normal Left and up Up, Quad's Left axis is
            // Cross((-1,0,0),(0,1,0)) = (0,0,-1), so the quad lies in the YZ plane.
            if (tiletype == (byte)MapTiles.Portal1)
            {
                ZRotation = 0f;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
                CollisionRects.Add(new BoundingBox((Position + (Vector3.Up * 5.9f)) - new Vector3(0.2f, 0.3f, 0.2f), (Position + (Vector3.Up * 5.9f)) + new Vector3(0.2f, 0.3f, 0.2f)));
                PortalRect = new BoundingBox((Position + (Vector3.Up * 0.6f)) - new Vector3(0.1f, 0, 0.5f), (Position + (Vector3.Up * 5.6f)) + new Vector3(0.1f, 0, 0.5f));
                portalquad = new Quad(Position + Vector3.Up * 3, 0, Vector3.Left, Vector3.Up, 5f, 5f, false);
            }
            else if (tiletype == (byte)MapTiles.Portal2)
            {
                // Portal2 mirrors Portal1 downward: its boxes, region and quad use Down offsets,
                // and the model is turned by Pi.
                ZRotation = MathHelper.Pi;
                CollisionRects.Add(new BoundingBox(Position - new Vector3(0.5f, 0.5f, 0.5f), Position + new Vector3(0.5f, 0.5f, 0.5f)));
                CollisionRects.Add(new BoundingBox((Position + (Vector3.Down * 5.9f)) - new Vector3(0.2f, 0.3f, 0.2f), (Position + (Vector3.Down * 5.9f)) + new Vector3(0.2f, 0.3f, 0.2f)));
                PortalRect = new BoundingBox((Position + (Vector3.Down * 5.6f)) - new Vector3(0.1f, 0, 0.5f), (Position + (Vector3.Down * 0.6f)) + new Vector3(0.1f, 0, 0.5f));
                portalquad = new Quad(Position + Vector3.Down * 3, 0, Vector3.Left, Vector3.Down, 5f, 5f, false);
            }

            portaltexture = portaltex;
            flashtexture = flashtex;


            quadEffect = new BasicEffect(m_Manager.m_Engine.GraphicsDevice);
            quadEffect.World = Matrix.Identity;
            quadEffect.DiffuseColor = Color.White.ToVector3();
            quadEffect.TextureEnabled = true;

            quadVertexDecl = VertexPositionNormalTexture.VertexDeclaration;

            FlashAnimFrame = -1f;

            // This portal's starting Life is counted into the station total; DrainLife later takes
            // it back out.
            m_Manager.m_Engine.StationStatus += Life;
        }

        /// <summary>
        /// For example, with Life 3 and a drain of 5 the station total drops by 3; with Life
        /// already 0 or below it drops by nothing.
        /// </summary>
        public override void DrainLife(float amount)
        {
            // The station total is lowered before the base call by the life each drain takes
            // from this object, no more than it has left.
            m_Manager.m_Engine.StationStatus -= MathHelper.Min(amount, MathHelper.Max(Life, 0));
            base.DrainLife(amount);
        }

        /// <summary>
        /// Runs the base death handling, then adds sound, an explosion particle and debris pieces.
        /// </summary>
        public override void Die()
        {
            base.Die();

            // The sound plays only when the player is within 20 units; random.Next(3) picks sound
            // 4, 5 or 6.
            if (Vector3.Distance(Position, m_Manager.m_Engine.player.Position) < 20)
            {
                m_Manager.m_Engine.PlaySound(4 + m_Manager.random.Next(3), 1f);
            }

            m_Manager.m_Engine.Particles.AddAnimParticle(1, Position + Vector3.Backward * 0.6f,
                                                        m_Manager.random.Next(100), 0, 100, 0, 3f + (float)(m_Manager.random.NextDouble() * 4.0));

            // The loop bound draws a new random.Next(5) + 3 on every check. Each bound is between
            // 3 and 7, so at least 3 and at most 7 pieces of debris are created.
            for (int i = 0; i < m_Manager.random.Next(5) + 3; i++)
            {
                // Each piece starts at a random point inside the first collision box, which is the
                // unit cube at the portal's base.
                float x = MathHelper.Lerp(CollisionRects[0].Min.X, CollisionRects[0].Max.X, (float)m_Manager.random.NextDouble());
                float y = MathHelper.Lerp(CollisionRects[0].Min.Y, CollisionRects[0].Max.Y, (float)m_Manager.random.NextDouble());
                float z = MathHelper.Lerp(CollisionRects[0].Min.Z, CollisionRects[0].Max.Z, (float)m_Manager.random.NextDouble());
                m_Manager.CreateStationDebris(new Vector3(x,y,z));
            }
        }

        /// <summary>
        /// Advances all timers using the millisecond part of the elapsed time. The portal quad
        /// fades out while the portal is inactive and fades back in once it is active again.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (InactivityTimer > 0f)
            {
                // A timer of 30 runs out after 3000 ms; it is then cleared to 0 so that the
                // fade-in branch takes over.
                InactivityTimer -= 0.01f * gameTime.ElapsedGameTime.Milliseconds;
                if (InactivityTimer <= 0f)
                {
                    IsActive = true;
                    InactivityTimer = 0f;
                }

                portalAlpha = Math.Max(0f, portalAlpha - 0.001f * gameTime.ElapsedGameTime.Milliseconds);
            }
            else
            {
                portalAlpha = Math.Min(1f, portalAlpha + 0.001f * gameTime.ElapsedGameTime.Milliseconds);
            }

            // The flash frame gains 0.07 per millisecond, so a whole flash takes about 900 ms.
            // Alpha rises over frames 0 to 32 and falls after that; for example, frame 16 gives
            // 0.5 and frame 48 gives 1 - 16/32 = 0.5.
            if (FlashAnimFrame >= 0f)
            {
                FlashAnimFrame += 0.07f * gameTime.ElapsedGameTime.Milliseconds;

                if (FlashAnimFrame < 32f) // Fade In
                {
                    FlashAlpha = FlashAnimFrame / 32f;
                }
                else // Fade Out
                {
                    FlashAlpha = 1f - ((FlashAnimFrame - 32f) / 32f);
                }

                // Past frame 63 the flash stops. Draw checks for -1 and skips the flash quad.
                if (FlashAnimFrame > 63f)
                {
                    FlashAnimFrame = -1f;
                }

                flashquad.Update((int)FlashAnimFrame, false);
            }

            AnimFrame += 0.04f * gameTime.ElapsedGameTime.Milliseconds;

            if (AnimFrame > 63f)
            {
                AnimFrame = 0f;
            }

            // Truncating to int picks a sheet cell; Quad rebuilds its texture coordinates only
            // when that cell changes.
            portalquad.Update((int)AnimFrame, false);
        }

        /// <summary>
        /// Draws the model with rotation first and translation second, so the turn happens about
        /// the portal's own origin. The effect must expose matWorldViewProj, matWorld, ColorMap,
        /// NormalMap and diffuseColor. Every mesh part is drawn once for each pass.
        /// </summary>
        public override void Draw(Effect effect)
        {
            m_WorldMatrix = Matrix.CreateRotationZ(ZRotation) * Matrix.CreateTranslation(Position);

            effect.Parameters["matWorldViewProj"].SetValue(m_WorldMatrix * m_Manager.Cam.View * m_Manager.Cam.Projection);
            effect.Parameters["matWorld"].SetValue(m_WorldMatrix);

            effect.Parameters["ColorMap"].SetValue(m_ColorMap);
            effect.Parameters["NormalMap"].SetValue(m_NormalMap);
            effect.Parameters["diffuseColor"].SetValue(color.ToVector4());

            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                // Pass the transform matrix world and normal mapping into HLSL shader
                effect.CurrentTechnique.Passes[i].Apply();

                for (int meshCounter = 0; meshCounter < m_Model.Meshes.Count; meshCounter++)
                {
                    for (int partCounter = 0; partCounter < m_Model.Meshes[meshCounter].MeshParts.Count; partCounter++)
                    {
                        m_Manager.Graphics.SetVertexBuffer(m_Model.Meshes[meshCounter].MeshParts[partCounter].VertexBuffer);
                        m_Manager.Graphics.Indices = m_Model.Meshes[meshCounter].MeshParts[partCounter].IndexBuffer;
                        m_Manager.Graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                                  m_Model.Meshes[meshCounter].MeshParts[partCounter].VertexOffset, 0,
                                                                  m_Model.Meshes[meshCounter].MeshParts[partCounter].NumVertices,
                                                                  m_Model.Meshes[meshCounter].MeshParts[partCounter].StartIndex,
                                                                  m_Model.Meshes[meshCounter].MeshParts[partCounter].PrimitiveCount);
                    }
                }

            }
        }

        /// <summary>
        /// Receiving side of a teleport. The portal goes inactive for about 3000 ms and starts its
        /// flash, so TeleportObject on this portal returns at once while the object is still inside
        /// it. A Player, Mine, Lasershot or Meteor is moved 3 units toward the open side, the
        /// centre of the portal quad, with a shock effect whose strength depends on its type.
        /// Objects of any other type still start the flash and deactivation but are not moved.
        /// </summary>
        public void FetchObject(object obj)
        {
            InactivityTimer = 30f;
            IsActive = false;
            FlashAnimFrame = 0f;

            if (kind == (byte)MapTiles.Portal1)
            {
                // The flash quad is 32x32 with normal Backward; Cross(Backward, Up) gives Left, so
                // it lies in the XY plane, across the portal quad.
                flashquad = new Quad(Position + Vector3.Up * 3, (int)FlashAnimFrame, Vector3.Backward, Vector3.Up, 32f, 32f, false);

                if (obj is Player)
                {
                    (obj as GameObject).Position = Position + Vector3.Up * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as GameObject).Position, 1f, 0.001f);
                }
                else if (obj is Mine)
                {
                    (obj as GameObject).Position = Position + Vector3.Up * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as GameObject).Position, 0.4f, 0.001f);
                }
                else if (obj is Lasershot)
                {
                    (obj as Lasershot).Position = Position + Vector3.Up * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as Lasershot).Position, 0.03f, 0.004f);
                }
                else if (obj is Meteor)
                {
                    (obj as Meteor).Position = Position + Vector3.Up * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as Meteor).Position, 0.03f, 0.004f);
                }
            }
            else if (kind == (byte)MapTiles.Portal2)
            {
                flashquad = new Quad(Position + Vector3.Down * 3, (int)FlashAnimFrame, Vector3.Backward, Vector3.Down, 32f, 32f, false);

                if (obj is Player)
                {
                    (obj as GameObject).Position = Position + Vector3.Down * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as GameObject).Position, 1f, 0.001f);
                }
                else if (obj is Mine)
                {
                    (obj as GameObject).Position = Position + Vector3.Down * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as GameObject).Position, 0.4f, 0.001f);
                }
                else if (obj is Lasershot)
                {
                    (obj as Lasershot).Position = Position + Vector3.Down * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as Lasershot).Position, 0.03f, 0.004f);
                }
                else if (obj is Meteor)
                {
                    (obj as Meteor).Position = Position + Vector3.Down * 3;
                    m_Manager.m_Engine.StartShockEffect((obj as Meteor).Position, 0.03f, 0.004f);
                }
            }
        }

        /// <summary>
        /// Sending side. Every object that is a StationPortal with a PortalID equal to
        /// PortsToPortalID receives FetchObject, including this portal if the two IDs are equal. If
        /// several portals match, the object ends at the last one in the list.
        /// </summary>
        public void TeleportObject(object obj)
        {
            if (!IsActive)
            {
                return;
            }

            for (int i = 0; i < m_Manager.GameObjects.Count; i++)
            {
                // Sounds and shocks run once for each matching portal. Shocks for non-player
                // objects start at the object's position before it is moved.
                if (m_Manager.GameObjects[i] is StationPortal && (m_Manager.GameObjects[i] as StationPortal).PortalID == PortsToPortalID)
                {
                    // Teleporty SFX!
                    if (obj is Player)
                    {
                        InactivityTimer = 30f;
                        IsActive = false;
                        FlashAnimFrame = 0f;

                        if (kind == (byte)MapTiles.Portal1)
                        {
                            flashquad = new Quad(Position + Vector3.Up * 3, (int)FlashAnimFrame, Vector3.Backward, Vector3.Up, 32f, 32f, false);
                        }
                        else if (kind == (byte)MapTiles.Portal2)
                        {
                            flashquad = new Quad(Position + Vector3.Down * 3, (int)FlashAnimFrame, Vector3.Backward, Vector3.Up, 32f, 32f, false);
                        }

                        // Player and Mine use sound 16; Lasershot and Meteor use sound 17.
                        m_Manager.m_Engine.PlaySound(16, 1f);
                    }
                    else if (obj is Mine)
                    {
                        m_Manager.m_Engine.StartShockEffect((obj as GameObject).Position, 0.4f, 0.001f);
                        m_Manager.m_Engine.PlaySound(16, 1f);
                    }
                    else if (obj is Lasershot)
                    {
                        m_Manager.m_Engine.StartShockEffect((obj as Lasershot).Position, 0.03f, 0.004f);
                        m_Manager.m_Engine.PlaySound(17, 1f);
                    }
                    else if (obj is Meteor)
                    {
                        m_Manager.m_Engine.StartShockEffect((obj as Meteor).Position, 0.03f, 0.004f);
                        m_Manager.m_Engine.PlaySound(17, 1f);
                    }

                    (m_Manager.GameObjects[i] as StationPortal).FetchObject(obj);
                }
            }
        }

        /// <summary>
        /// Draw this after the models, because depth is only read here: the translucent quads are
        /// hidden behind solid geometry but write no depth of their own. Culling is turned off so
        /// the quads show from both sides, and alpha blending is non-premultiplied.
        /// </summary>
        public void DrawPortalEffect()
        {
            m_Manager.Graphics.DepthStencilState = DepthStencilState.DepthRead;

            // Blend and rasterizer states are saved and put back at the end. Depth state is
            // instead reset to Default, whatever it was before.
            BlendState savedBlendState = m_Manager.m_Engine.GraphicsDevice.BlendState;
            RasterizerState savedRasterizerState = m_Manager.m_Engine.GraphicsDevice.RasterizerState;
            m_Manager.m_Engine.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            m_Manager.m_Engine.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            quadEffect.View = m_Manager.m_Engine.cam.View;
            quadEffect.Projection = m_Manager.m_Engine.cam.Projection;

            if (FlashAnimFrame >= 0f) // Flash
            {
                // While the flash plays, the depth test is turned off so the flash shows over
                // geometry in front of it. Depth reading is turned back on before the portal quad
                // is drawn.
                m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.None;

                quadEffect.Texture = flashtexture;
                quadEffect.Alpha = FlashAlpha;
                for (int i = 0; i < quadEffect.CurrentTechnique.Passes.Count; i++)
                {
                    quadEffect.CurrentTechnique.Passes[i].Apply();

                    // Draws 2 triangles from the quad's 4 vertices and 6 indices.
                    m_Manager.m_Engine.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, flashquad.Vertices,
                                                                                                    0, 4,
                                                                                                    flashquad.Indexes, 0, 2);

                }

                m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            }

            quadEffect.Texture = portaltexture;
            quadEffect.Alpha = portalAlpha;
            for (int i = 0; i < quadEffect.CurrentTechnique.Passes.Count; i++)
            {
                quadEffect.CurrentTechnique.Passes[i].Apply();

                m_Manager.m_Engine.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, portalquad.Vertices,
                                                                                                0, 4,
                                                                                                portalquad.Indexes, 0, 2);

            }

            m_Manager.m_Engine.GraphicsDevice.BlendState = savedBlendState;
            m_Manager.m_Engine.GraphicsDevice.RasterizerState = savedRasterizerState;
            m_Manager.m_Engine.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
    }

    /// <summary>
    /// Class that creates 4 vertices that make a quad
    /// </summary>
    public class Quad
    {
        /// <summary>
        /// Centre point of the quad; the corners spread width/2 and height/2 around it.
        /// </summary>
        public Vector3 Origin;
        public Vector3 UpperLeft;
        public Vector3 LowerLeft;
        public Vector3 UpperRight;
        public Vector3 LowerRight;
        public Vector3 Normal;
        public Vector3 Up;
        public Vector3 Left;
        Vector3 uppercenter;
        /// <summary>
        /// Last pattern passed to FillVertices. It starts at 0, and texture coordinates are
        /// recomputed only when a new pattern differs from it.
        /// </summary>
        float LastPattern;

        /// <summary>
        /// Texture coordinates of the four corners. They persist between calls so that an unchanged
        /// pattern can reuse them.
        /// </summary>
        Vector2 textureUpperLeft = Vector2.Zero;
        Vector2 textureUpperRight = Vector2.Zero;
        Vector2 textureLowerLeft = Vector2.Zero;
        Vector2 textureLowerRight = Vector2.Zero;

        public VertexPositionNormalTexture[] Vertices;
        public Int32[] Indexes;

        /// <summary>
        /// Builds the geometry from a centre point, a facing normal and an up axis; Left is
        /// Cross(normal, up). For Portal1 (origin P+3Up, 5x5, Left = Forward): the upper centre is
        /// P+5.5Up, UpperLeft is P+5.5Up+2.5Forward, and LowerLeft is P+0.5Up+2.5Forward.
        /// </summary>
        public Quad(Vector3 origin, int Pattern, Vector3 normal, Vector3 up, float width, float height, bool flip)
        {
            Vertices = new VertexPositionNormalTexture[4];
            Indexes = new Int32[6];

            Origin = origin;
            Normal = normal;
            Up = up;

            // Calculate the quad corners
            Left = Vector3.Cross(normal, Up);
            Vector3 uppercenter = (Up * height / 2) + origin;
            UpperLeft = uppercenter + (Left * width / 2);
            UpperRight = uppercenter - (Left * width / 2);
            LowerLeft = UpperLeft - (Up * height);
            LowerRight = UpperRight - (Up * height);

            FillVertices(Pattern, flip);
        }

        /// <summary>
        /// Recomputes all corners, then refills the vertices. Positions are always rewritten, but
        /// texture coordinates change only if the pattern differs from the last one.
        /// </summary>
        public void Update(Vector3 origin, int Pattern, Vector3 normal, Vector3 up, float width, float height, bool flip)
        {
            Origin = origin;
            Normal = normal;
            Up = up;

            // Calculate the quad corners
            Left = Vector3.Cross(normal, Up);
            uppercenter = (Up * height / 2) + origin;
            UpperLeft = uppercenter + (Left * width / 2);
            UpperRight = uppercenter - (Left * width / 2);
            LowerLeft = UpperLeft - (Up * height);
            LowerRight = UpperRight - (Up * height);

            FillVertices(Pattern, flip);
        }

        /// <summary>
        /// Returns early when the pattern is unchanged, so a change of flip alone is not applied
        /// here.
        /// </summary>
        public void Update(int Pattern, bool flip)
        {
            if (Pattern == LastPattern)
            {
                return;
            }
            FillVertices(Pattern, flip);
        }

        /// <summary>
        /// A pattern of 0 or more selects a cell in an 8x8 grid of 0.125-sized cells, with column
        /// pattern % 8 and row pattern / 8. For example, pattern 19 gives column 3 and row 2, so u
        /// runs 0.375 to 0.5 and v runs 0.25 to 0.375. A negative pattern maps the whole texture.
        /// Flip swaps the left and right u values, which mirrors the image horizontally.
        /// </summary>
        private void FillVertices(int Pattern, bool flip)
        {
            if (Pattern != LastPattern)
            {
                if (Pattern >= 0)
                {
                    float tilesizex = 0.125f;
                    float tilesizey = 0.125f;
                    int tilex = Pattern % 8;
                    int tiley = Pattern / 8;

                    if (!flip)
                    {
                        textureUpperLeft.X = (float)tilex * tilesizex;
                        textureUpperLeft.Y = (float)tiley * tilesizey;
                        textureUpperRight.X = (float)tilex * tilesizex + tilesizex;
                        textureUpperRight.Y = (float)tiley * tilesizey;
                        textureLowerLeft.X = (float)tilex * tilesizex;
                        textureLowerLeft.Y = (float)tiley * tilesizey + tilesizey;
                        textureLowerRight.X = (float)tilex * tilesizex + tilesizex;
                        textureLowerRight.Y = (float)tiley * tilesizey + tilesizey;
                    }
                    else
                    {
                        textureUpperRight.X = (float)tilex * tilesizex;
                        textureUpperRight.Y = (float)tiley * tilesizey;
                        textureUpperLeft.X = (float)tilex * tilesizex + tilesizex;
                        textureUpperLeft.Y = (float)tiley * tilesizey;
                        textureLowerRight.X = (float)tilex * tilesizex;
                        textureLowerRight.Y = (float)tiley * tilesizey + tilesizey;
                        textureLowerLeft.X = (float)tilex * tilesizex + tilesizex;
                        textureLowerLeft.Y = (float)tiley * tilesizey + tilesizey;
                    }
                }
                else
                {
                    if (!flip)
                    {
                        textureUpperLeft.X = 0.0f;
                        textureUpperLeft.Y = 0.0f;
                        textureUpperRight.X = 1.0f;
                        textureUpperRight.Y = 0.0f;
                        textureLowerLeft.X = 0.0f;
                        textureLowerLeft.Y = 1.0f;
                        textureLowerRight.X = 1.0f;
                        textureLowerRight.Y = 1.0f;
                    }
                    else
                    {
                        textureUpperRight.X = 0.0f;
                        textureUpperRight.Y = 0.0f;
                        textureUpperLeft.X = 1.0f;
                        textureUpperLeft.Y = 0.0f;
                        textureLowerRight.X = 0.0f;
                        textureLowerRight.Y = 1.0f;
                        textureLowerLeft.X = 1.0f;
                        textureLowerLeft.Y = 1.0f;
                    }
                }
            }

            LastPattern = Pattern;

            // Normals and positions are rewritten on every fill, even when the texture coordinates
            // are kept.
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].Normal = Normal;
            }
            // Fill in texture coordinates to display full texture
            // on quad
            Vertices[0].Position = LowerLeft;
            Vertices[0].TextureCoordinate = textureLowerLeft;
            Vertices[1].Position = UpperLeft;
            Vertices[1].TextureCoordinate = textureUpperLeft;
            Vertices[2].Position = LowerRight;
            Vertices[2].TextureCoordinate = textureLowerRight;
            Vertices[3].Position = UpperRight;
            Vertices[3].TextureCoordinate = textureUpperRight;

            // Vertex order is lower-left, upper-left, lower-right, upper-right. Triangles 0,1,2
            // and 2,1,3 share the diagonal from upper-left to lower-right and together cover the
            // rectangle.
            Indexes[0] = 0;
            Indexes[1] = 1;
            Indexes[2] = 2;
            Indexes[3] = 2;
            Indexes[4] = 1;
            Indexes[5] = 3;
        }
    }
}
