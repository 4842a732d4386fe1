/*
 * Zap finds the gem nearest the owner, checks that the straight line to it within MaxLength is not
 * blocked by other objects' boxes, and if so marks that gem zapped and starts the sound. Zap
 * leaves behind the beam's midpoint, length, rotation and IsActive. Update uses IsActive to fade
 * Alpha in or out, stops the sound when inactive, and rebuilds the quad from those values. Draw
 * renders that quad with the current Alpha and skips drawing once the beam has fully faded.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace GemChase
{
    public class ZapBeam
    {
        Texture2D texture;
        public bool IsActive = true;
        /// <summary>
        /// The nearest gem must be at most this far from the owner, in world units, for the beam to
        /// fire.
        /// </summary>
        private const float MaxLength = 4.0f;
        Quad quad;
        VertexDeclaration quadVertexDecl;
        BasicEffect quadEffect;
        Vector3 position;
        Vector3 Rotation;
        float direction;
        float length;
        float animFrame;
        public Color color;
        /// <summary>
        /// Alpha stays within 0 to 1 and changes by 0.005 per millisecond, so a full fade in or out
        /// takes about 200 ms.
        /// </summary>
        float Alpha;
        GameObject owner;
        GemChaseGame game;
        SoundEffectInstance zapsound;
        Ray zapRay;

        public Gem ZappedGem;

        public ZapBeam(GemChaseGame game, GameObject Owner, Texture2D Tex, SoundEffectInstance zapSound)
        {
            zapsound = zapSound;
            this.game = game;
            owner = Owner;
            color = Color.White;
            texture = Tex;
            // This quad is only a starting shape; Update rebuilds it every frame from Zap's
            // results.
            quad = new Quad(Vector3.Zero, 0, Vector3.Backward, Vector3.Up, 50, 50, false);

            quadEffect = new BasicEffect(game.GraphicsDevice);
            quadEffect.World = Matrix.Identity;
            quadEffect.DiffuseColor = color.ToVector3();
            quadEffect.TextureEnabled = true;
            quadEffect.Texture = Tex;

            quadVertexDecl = VertexPositionNormalTexture.VertexDeclaration;

            // Here direction is still 0, so Rotation comes out as about (0, 1, 0).
            Rotation = Vector3.Normalize(new Vector3(
                (float)Math.Cos(direction + MathHelper.PiOver2),
                (float)Math.Sin(direction + MathHelper.PiOver2), 0.0f));
            IsActive = true;
            zapRay = new Ray();

        }

        public void Zap()
        {

            // A gem farther away than this starting distance is never picked.
            float dist = 100000.0f;
            float closestDistance = 100000.0f;
            ZappedGem = null;
            // Clearing IsActive first means that every path that doesn't reach the success branch
            // leaves the beam fading out.
            IsActive = false;

            //find closest gem
            for (int i = 0; i < game.ObjectManager.ActiveGameObjects.Count; i++)
            {
                if (game.ObjectManager.ActiveGameObjects[i] is Gem)
                {
                    dist = Vector3.Distance(owner.Position,
                        game.ObjectManager.ActiveGameObjects[i].Position);
                    if (dist < closestDistance)
                    {
                        closestDistance = dist;
                        ZappedGem = game.ObjectManager.ActiveGameObjects[i]
                            as Gem;
                    }
                }
            }

            // Only the single nearest gem is tested; if it lies beyond MaxLength, closer-than-that
            // gems don't exist and nothing fires.
            if (closestDistance <= MaxLength && ZappedGem != null)
            {
                zapRay.Position = owner.Position;
                length = closestDistance;
                // The quad is centred halfway between owner and gem, and its length equals their
                // distance, so it spans the gap.
                position = owner.Position +
                    (ZappedGem.Position - owner.Position) / 2.0f;
                // This is the angle from the gem towards the owner, in the XY plane only. With
                // owner at (0,0) and gem at (3,0), it is atan2(0, -3) = pi. The ray then points
                // along pi + pi = 2pi, which is (1,0,0), towards the gem. Rotation uses pi + pi/2,
                // which gives (0,-1,0), perpendicular to the beam.
                direction = (float)Math.Atan2(owner.Position.Y
                    - ZappedGem.Position.Y, owner.Position.X
                    - ZappedGem.Position.X);
                Rotation = Vector3.Normalize(new Vector3(
                    (float)Math.Cos(direction + MathHelper.PiOver2),
                    (float)Math.Sin(direction + MathHelper.PiOver2), 0.0f));
                zapRay.Direction = Vector3.Normalize(new Vector3(
                    (float)Math.Cos(direction + MathHelper.Pi),
                    (float)Math.Sin(direction + MathHelper.Pi), 0.0f));

                bool success = true;
                BoundingBox box;
                float? intersection;
                //loop through game objects
                for (int i = 0; i < game.ObjectManager.ActiveGameObjects.Count; i++)
                {
                    // The owner, where the ray starts, and the gem, where it ends, don't block it.
                    if (game.ObjectManager.ActiveGameObjects[i] == owner || game.ObjectManager.ActiveGameObjects[i] == ZappedGem)
                        continue;
                    //loop through rectangles
                    for (int j = 0; j < game.ObjectManager.ActiveGameObjects[i].CollisionRects.Count; j++)
                    {
                        box = game.ObjectManager.ActiveGameObjects[i].CollisionRects[j];
                        // Any box nearer than the gem blocks the beam.
                        zapRay.Intersects(ref box, out intersection);
                        // The ray direction is normalized, so the hit distance is in world units
                        // and compares directly with the gem distance. The break leaves only this
                        // object's box loop.
                        if (intersection != null && intersection < closestDistance)
                        {
                            success = false;
                            break;
                        }
                    }
                    // A portal's own rectangle also blocks the beam, in addition to its collision
                    // boxes.
                    if (game.ObjectManager.ActiveGameObjects[i] is StationPortal)
                    {
                        box = (game.ObjectManager.ActiveGameObjects[i] as
                            StationPortal).PortalRect;
                        zapRay.Intersects(ref box, out intersection);
                        if (intersection != null && intersection < closestDistance)
                        {
                            success = false;
                        }
                    }
                }
                if (success)
                {
                    IsActive = true;
                    if (ZappedGem != null)
                    {
                        ZappedGem.IsZapped = true;
                    }
                    // The sound is started only when it isn't already playing, so repeated zaps
                    // don't restart it.
                    if (zapsound.State != SoundState.Playing)
                    {
                        zapsound.Play();
                    }
                }
            }
            else
            {
                // This drops a gem that was found but lies out of range, so callers see no target.
                ZappedGem = null;
            }
        }

        public void Update(GameTime gameTime)
        {
            if (IsActive)
                Alpha = Math.Min(1.0f, Alpha + 0.005f * gameTime.ElapsedGameTime.Milliseconds);
            else
            {
                // Once the beam is inactive, its sound is cut off rather than left to finish.
                if (zapsound.State == SoundState.Playing)
                {
                    zapsound.Stop();
                }
                Alpha = Math.Max(0.0f, Alpha - 0.005f * gameTime.ElapsedGameTime.Milliseconds);
            }
            // Because of the clamp, Alpha reaches exactly 0, and at that point the animation and
            // quad work are skipped.
            if (Alpha == 0)
                return;

            // At 0.03 frames per millisecond the counter reaches 64 after about 2.1 seconds and
            // wraps. Its integer part, 0 to 63, is the frame passed to the quad.
            animFrame += 0.03f * gameTime.ElapsedGameTime.Milliseconds;
            if (animFrame >= 64)
                animFrame = 0.0f;

            // The quad is as long as the gem distance and 0.5 wide.
            quad.Update(position, (int)animFrame, Vector3.Backward,
                Rotation, length, 0.5f, false);
        }

        public void Draw()
        {
            if (Alpha == 0)
                return;
            // The previous blend state is saved and restored after drawing, so later draws keep
            // their own blending.
            BlendState tmpAlphaBlend = game.GraphicsDevice.BlendState;
            game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

            quadEffect.View = game.cam.View;
            quadEffect.Projection = game.cam.Projection;
            quadEffect.Alpha = Alpha;

            for (int i = 0; i < quadEffect.CurrentTechnique.Passes.Count; i++)
            {
                quadEffect.CurrentTechnique.Passes[i].Apply();
                // Each pass draws 4 vertices as 2 triangles.
                game.GraphicsDevice.DrawUserIndexedPrimitives
                (PrimitiveType.TriangleList, quad.Vertices, 0, 4,
                    quad.Indexes, 0, 2);

            }
            game.GraphicsDevice.BlendState = tmpAlphaBlend;
        }
    }
}
