/*
 * Animates one piece of text that grows from scale 1 to 6 while fading from opaque to transparent,
 * kept centred on the point (640, 360). Update advances the animation and Draw renders it, and
 * both do nothing once the scale reaches 6.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class CountdownDigit
    {
        SpriteFont Font;
        string text;
        Vector2 Position = Vector2.Zero;

        float Alpha;
        Color color;

        float Size = 1;


        public CountdownDigit(SpriteFont font, string text)
        {
            this.Font = font;
            this.text = text;
        }

        public void Update(GameTime gameTime)
        {
            if (Size >= 6)
            {
                return;
            }
            // Growth is 0.006 per millisecond, so the climb from 1 to 6 takes about 833 ms.
            // Math.Min clamps the last step to exactly 6 so the early-return checks take effect.
            Size = Math.Min(Size + 0.006f * gameTime.ElapsedGameTime.Milliseconds, 6f);

            // Maps scale 1..6 linearly onto alpha 1..0; for example Size 3.5 gives 1 - 2.5/5 =
            // 0.5, which becomes a colour alpha of 127.
            Alpha = 1 - (Size - 1) / 5;

            color = new Color(255, 255, 255, (int)(255 * Alpha));

            // Subtracts half the scaled text size so the text's centre stays at (640, 360) as it
            // grows.
            Position.X = 640 - Font.MeasureString(text).X / 2 * Size;
            Position.Y = 360 - Font.MeasureString(text).Y / 2 * Size;
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (Size >= 6)
            {
                return;
            }
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spritebatch.DrawString(Font, text, Position, color, 0, Vector2.Zero, Size, SpriteEffects.None, 0);
            spritebatch.End();
        }
    }
}
