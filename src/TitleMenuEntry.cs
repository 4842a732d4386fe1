/*
 * Draws one title-menu sprite that spins about its bottom centre. Its rotation eases toward a
 * target angle, and selecting or deselecting moves that target by half a turn in the given
 * direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GemChase
{
    internal class TitleMenuEntry
    {
        Texture2D tex;
        Vector2 Origin;
        Vector2 Position;
        public bool IsSelected = false;
        /// <summary>
        /// Both angles start at π, so a new or reset entry is drawn upside down about its origin
        /// until a selection turns it.
        /// </summary>
        float Rotation = MathHelper.Pi;
        float DestRotation = MathHelper.Pi;

        public TitleMenuEntry(Texture2D tex, Vector2 Position)
        {
            this.tex = tex;
            this.Position = Position;
            Rotation = MathHelper.Pi;
            DestRotation = MathHelper.Pi;

            // The bottom-centre origin makes the sprite swing around its lower edge.
            Origin = new Vector2(tex.Width / 2, tex.Height);
        }

        public void Reset()
        {
            IsSelected = false;
            Rotation = MathHelper.Pi;
            DestRotation = MathHelper.Pi;
        }

        public void Select(int direction)
        {
            IsSelected = true;
            // Direction 1 adds π and any other value subtracts it. Calls accumulate, since the
            // angle is never wrapped.
            if (direction == 1)
                DestRotation += MathHelper.Pi;
            else
                DestRotation -= MathHelper.Pi;
        }
        public void DeSelect(int direction)
        {
            IsSelected = false;
            if (direction == 1)
                DestRotation += MathHelper.Pi;
            else
                DestRotation -= MathHelper.Pi;
        }

        public void Update(GameTime gameTime, float Alpha)
        {
            // Covers 0.3% of the remaining angle per millisecond, about 4.8% per 16 ms frame.
            Rotation = MathHelper.Lerp(Rotation, DestRotation, 0.003f * gameTime.ElapsedGameTime.Milliseconds);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(tex, Position, null, Color.White, Rotation, Origin, 1, SpriteEffects.None, 0);
        }
    }
}
