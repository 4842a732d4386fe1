/*
 * Draws one line of menu text whose color eases each frame toward a selected or an unselected
 * color, while the caller sets its opacity. Draw only uses the current color, so Update must run
 * for any change to show.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    internal class MenuEntry
    {
        SpriteFont font;

        string text;
        float Size = 1;

        Vector2 Position;

        /// <summary>
        /// Starts transparent, so the entry fades in from nothing over its first updates.
        /// </summary>
        public Color color = Color.Transparent;
        Color selectedColor = Color.Transparent;
        Color nonselectedColor = Color.Transparent;

        /// <summary>
        /// If selected, the color interpolation goes in the other direction
        /// </summary>
        public bool IsSelected = false;

        public MenuEntry(SpriteFont font, string text, Vector2 Position, float size, Color selectedColor, Color nonselectedColor)
        {
            this.font = font;
            this.text = text;
            this.Position = Position;
            Size = size;
            this.selectedColor = selectedColor;
            this.nonselectedColor = nonselectedColor;
        }

        public void Update(GameTime gameTime, float Alpha)
        {
            // The lerp amount is 0.01 per ms, so a 16 ms frame moves the color 16% of the
            // remaining way to its target.
            if (IsSelected)
                color = Color.Lerp(color, selectedColor, 0.01f * gameTime.ElapsedGameTime.Milliseconds);
            else color = Color.Lerp(color, nonselectedColor, 0.01f * gameTime.ElapsedGameTime.Milliseconds);
            // Alpha overwrites the lerped alpha, so the caller's value wins; it should lie in
            // 0..255 because the byte cast doesn't clamp.
            color.A = (byte)Alpha;
        }

        public void Draw(SpriteBatch spriteBatch)
        {

            spriteBatch.DrawString(font, text, Position, color, 0, Vector2.Zero, Size, SpriteEffects.None, 0);
        }
    }
}
