/*
 * Shows a full-screen help image that fades in and out over the scene. FadeIn and FadeOut only set
 * a direction, Update moves the alpha each frame, and when a fade-out reaches zero it clears
 * IsActive so Draw stops drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GemChase
{
    class HelpScreen
    {
        Texture2D pic = null;
        /// <summary>
        /// 0 means idle, 1 fading in, 2 fading out.
        /// </summary>
        byte FadeDir = 0;
        float FadeAlpha = 0;

        public bool IsActive = false;

        public HelpScreen(ContentManager content)
        {
            pic = content.Load<Texture2D>("Textures/helpscreen");
        }

        public void FadeOut()
        {
            FadeDir = 2;
        }

        public void FadeIn()
        {
            FadeDir = 1;
            IsActive = true;
        }

        public void Update(GameTime gameTime)
        {
            int dt = gameTime.ElapsedGameTime.Milliseconds;
            switch (FadeDir)
            {
                case 1:
                    // At .3 alpha per millisecond a full fade between 0 and 255 takes about 850
                    // ms.
                    FadeAlpha += .3f*dt;
                    if (FadeAlpha>=255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
                    }
                    break;
                case 2:
                    FadeAlpha -= .3f * dt;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                        IsActive = false;
                    }
                    break;
                default:
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                // Draws into the caller's SpriteBatch, so Begin must already have been called.
                spritebatch.Draw(pic, Vector2.Zero, new Color(255,255,255,(int)FadeAlpha));
            }
        }
    }
}
