/*
 * Moves one laser shot in a straight line across the XY plane, tests it against the player and the
 * collidable game objects, and draws it as a textured quad. The constructor fixes speed and range
 * from the owner's type, and Reset lets an inactive shot be fired again. Update moves the shot,
 * ends it when it is out of range, then runs TestCollision. TestCollision goes through
 * BroadCollision to DetailCollision for damage, portal teleports and mine knockback. A shot never
 * collides with its own owner.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;


namespace GemChase
{
    class Lasershot
    {
        public bool IsActive = true;
        Texture2D texture;
        Quad quad;
        VertexDeclaration quadVertexDecl;
        BasicEffect quadEffect;
        Vector3 movementdelta;
        Vector3 Rotation;
        float direction;
        internal Vector3 Position;
        float speed;
        float Size;
        float distance;
        float maxdistance;
        /// <summary>
        /// Half-extents of the hit box, so the box is 0.2 by 0.2 by 1.0 units centred on Position.
        /// </summary>
        Vector3 BroadBBoxSize = new Vector3(0.1f, 0.1f, 0.5f);
        public Color color;
        GemChaseGame game;
        GameObject owner;
        BoundingBox CollisionBB;





        public Lasershot(GemChaseGame game, GameObject Owner, Color Col, Vector3 Position, Texture2D Tex, float Direction, float size)
        {
            this.game = game;
            owner = Owner;
            if (owner is Fighter)
            {
                // Speeds are world units per millisecond; at 0.025, a fighter shot moving along an
                // axis uses up its 35 units of range in 1400 ms.
                speed = 0.025f;
                maxdistance = 35;
            }
            else if (owner is StationTurret)
            {
                speed = 0.035f;
                maxdistance = 35;
            }
            else
            {
                speed = 0.01f;
                maxdistance = 25;
            }

            color = Col;
            Size = size;
            this.Position = Position;
            movementdelta = Vector3.Zero;
            distance = 0;
            texture = Tex;
            direction = Direction;
            // Unit vector for the firing direction plus a quarter turn, passed to the quad as its
            // up vector.
            Rotation = Vector3.Normalize(new Vector3((float)Math.Cos(direction + (float)Math.PI / 2), (float)Math.Sin(direction + (float)Math.PI / 2), 0));
            quad = new Quad(Vector3.Zero, 0, Vector3.Backward, Vector3.Up, 50.0f, 50.0f, false);

            quadEffect = new BasicEffect(game.GraphicsDevice);
            quadEffect.World = Matrix.Identity;
            quadEffect.DiffuseColor = color.ToVector3();

            quadEffect.TextureEnabled = true;
            quadEffect.Texture = Tex;
            quadVertexDecl = VertexPositionNormalTexture.VertexDeclaration;
            CollisionBB = new BoundingBox(Position - BroadBBoxSize, Position + BroadBBoxSize);
        }




        public void Reset(Vector3 Position, float Direction)
        {
            this.Position = Position;
            movementdelta = Vector3.Zero;
            distance = 0;
            direction = Direction;
            Rotation = Vector3.Normalize(new Vector3((float)Math.Cos(direction + (float)Math.PI / 2), (float)Math.Sin(direction + (float)Math.PI / 2), 0));
            CollisionBB = new BoundingBox(Position - BroadBBoxSize, Position + BroadBBoxSize);
            IsActive = true;
            // A default GameTime has zero elapsed time, so this moves nothing but rebuilds the
            // quad at the new position and runs a collision test at once.
            Update(new GameTime());
        }

        private int DetailCollision(int nr)
        {
            // 99999 marks the player rather than an index into GameObjects, and a player hit
            // returns that same positive value; player rects are tested from index 1 upward.
            if (nr == 99999)
            {
                for (int i = 1; i < game.player.CollisionRects.Count; i++)
                {
                    var box = game.player.CollisionRects[i];
                    if (box.Contains(CollisionBB) != ContainmentType.Disjoint)
                    {
                        game.player.DrainLife(10);
                        return 99999;

                    }
                }
            }
            else if (game.ObjectManager.GameObjects[nr].CollisionResponse == true && game.ObjectManager.GameObjects[nr] != owner)
                for (int i = 0; i < game.ObjectManager.GameObjects[nr].CollisionRects.Count; i++)
                {
                    // If the shot touches the rect of an active portal, the portal teleports the
                    // shot instead of taking damage, and -1 keeps the shot flying.
                    if (game.ObjectManager.GameObjects[nr] is StationPortal && (game.ObjectManager.GameObjects[nr] as StationPortal).IsActive && (game.ObjectManager.GameObjects[nr] as StationPortal).PortalRect.Contains(CollisionBB) != ContainmentType.Disjoint)
                    {
                        (game.ObjectManager.GameObjects[nr] as StationPortal).TeleportObject(this);
                        return -1;
                    }
                    else
                        if (game.ObjectManager.GameObjects[nr].CollisionRects[i].Contains(CollisionBB) != ContainmentType.Disjoint)
                        {
                            game.ObjectManager.GameObjects[nr].DrainLife(15);

                            // Mines are also knocked back along the shot's direction.
                            if (game.ObjectManager.GameObjects[nr] is Mine)
                                (game.ObjectManager.GameObjects[nr] as Mine).AddShockVelocity(direction, 0.002f);
                            return 1;
                        }
                }

            return -1;
        }

        bool BroadCollision()
        {
            // The player is tested first, so a shot overlapping both the player and an object
            // damages only the player; shots owned by the player skip this test.
            if (owner != game.player)
                if (game.player.CompleteBoundingBox.Contains(CollisionBB) != ContainmentType.Disjoint)
                    if (DetailCollision(99999) > 0)
                        return true;

            for (int i = 0; i < game.ObjectManager.GameObjects.Count; i++)
                if (game.ObjectManager.GameObjects[i] != owner)
                    if (game.ObjectManager.GameObjects[i].CollisionResponse == true)
                        if (game.ObjectManager.GameObjects[i].CompleteBoundingBox.Contains(CollisionBB) != ContainmentType.Disjoint)
                            if (DetailCollision(i) > 0)
                                return true;

            return false;
        }
        void TestCollision()
        {

            if (BroadCollision() == true)
            {
                // The impact effect is placed 0.1 units along +Z from the shot.
                game.Particles.AddAnimParticle(3, Position + Vector3.Backward * 0.1f, 0, 0, 50, 0, 0.5f);

                // The impact sound plays only within 20 units of the player, at index 8 plus
                // game.random.Next(2).
                if (Vector3.Distance(Position, game.player.Position) < 20)
                    game.PlaySound(8 + game.random.Next(2), 0.8f);

                IsActive = false;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            movementdelta.X = (float)Math.Cos(direction) * speed * gameTime.ElapsedGameTime.Milliseconds;
            movementdelta.Y = (float)Math.Sin(direction) * speed * gameTime.ElapsedGameTime.Milliseconds;
            Position += movementdelta;
            CollisionBB = new BoundingBox(Position - BroadBBoxSize, Position + BroadBBoxSize);
            // Range is counted as |dx|+|dy| per step: at 45 degrees, speed 0.025 and 16 ms, each
            // component is about 0.283, adding 0.566 to distance while the shot moves 0.4.
            distance += Math.Abs(movementdelta.X) + Math.Abs(movementdelta.Y);
            quad.Update(Position, -1, Vector3.Backward, Rotation, Size, Size, false);

            // The collision test below still runs on the frame the shot leaves its range.
            if (distance > maxdistance)
                IsActive = false;

            TestCollision();
        }

        public void Draw()
        {
            if (!IsActive)
                return;
            // The device blend state is saved and restored, so only the shot is drawn
            // non-premultiplied.
            var b = game.GraphicsDevice.BlendState;
            game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            // World stays identity because quad.Update places the vertices at the shot's world
            // position.
            quadEffect.View = game.cam.View;
            quadEffect.Projection = game.cam.Projection;
            
            for (int j = 0; j < quadEffect.CurrentTechnique.Passes.Count; j++)
            {

                quadEffect.CurrentTechnique.Passes[j].Apply();
                game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
            game.GraphicsDevice.BlendState = b;               
        }




        /// <summary>
        /// Draws the same quad through an effect supplied by the caller, which must already have
        /// set that effect's parameters; only the blend state is changed and then restored.
        /// </summary>
        public void DrawDepth(Effect effect)
        {
            if (!IsActive)
                return;
            var b = game.GraphicsDevice.BlendState;
            game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;


            for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
            {

                effect.CurrentTechnique.Passes[j].Apply();
                game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, quad.Vertices, 0, 4, quad.Indexes, 0, 2);
            }
            game.GraphicsDevice.BlendState = b;
        }
    }
}
