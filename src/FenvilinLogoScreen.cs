/*
 * Shows one of two splash logos, chosen by type: 1 uses the dino logo and its sound, and any other
 * value uses the second logo and its sound. A black overlay fades away, the sound plays, and once
 * it has ended the overlay fades back to black and the game moves on to the next screen. Update
 * steps through these stages with FadeDir and pauses or resumes the sound as the game window loses
 * or regains focus. Draw clears to black and draws the logo under the overlay.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    internal class FenvilinLogoScreen
    {
        private ContentManager Content;
        GemChaseGame game;
        private Texture2D logo;
        private SoundEffect dinosound;
        private SoundEffectInstance dinosfx;

        private byte FadeDir = 1;
        /// <summary>
        /// FadeAlpha is the opacity of the black overlay, so it starts at 255 with the screen fully
        /// covered.
        /// </summary>
        private float FadeAlpha = 255;
        private int type = 1; //1 = fenvilin 2 = evlebex

        public FenvilinLogoScreen(ContentManager content, GemChaseGame game, int type)
        {
            this.game = game;
            this.type = type;
            this.Content = content;
            // Unloads everything this ContentManager had loaded before the logo assets are loaded
            // into it.
            this.Content.Unload();
            if (type == 1)
            {
                this.logo = this.Content.Load<Texture2D>("Textures/dinologo");
                this.dinosound = this.Content.Load<SoundEffect>("Sound/fenvilin");
                this.dinosfx = dinosound.CreateInstance();
                // Only the first logo's sound is lowered to 0.6; the other keeps the instance
                // default.
                this.dinosfx.Volume = .6f;
            }
            else
            {
                this.logo = this.Content.Load<Texture2D>("Textures/Title/DMSNlogo");
                this.dinosound = this.Content.Load<SoundEffect>("Sound/EvleBexSplashscreen");
                this.dinosfx = dinosound.CreateInstance();
            }
        }

        public void FadeOut()
        {
            this.FadeDir = 2;
        }

        public void CheckSoundOutput()
        {
            if (!this.game.IsActive && this.dinosfx.State == SoundState.Playing)
            {
                this.dinosfx.Pause();
            }
            else if (this.game.IsActive && this.dinosfx.State == SoundState.Paused)
            {
                this.dinosfx.Resume();
            }
        }

        public void Update(GameTime gameTime)
        {
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            this.CheckSoundOutput();
            switch (this.FadeDir)
            {
                case 0:
                    {
                        // Starts the fade-out once the sound has ended; a sound paused while the
                        // window is out of focus holds the logo.
                        if (this.dinosfx.State == SoundState.Stopped)
                        {
                            this.FadeDir = 2;
                        }
                        break;
                    }
                case 1:
                    {
                        // The overlay clears at 0.6 per ms, which takes about 425 ms from 255 to
                        // 0. The sound starts only once the logo is fully visible.
                        this.FadeAlpha -= 0.6f * ms;
                        if (this.FadeAlpha <= 0)
                        {
                            this.FadeAlpha = 0;
                            this.dinosfx.Play();
                            this.FadeDir = 0;
                        }
                        break;
                    }
                case 2:
                    {
                        this.FadeAlpha += 0.6f * ms;
                        if (this.FadeAlpha >= 255)
                        {
                            this.FadeAlpha = 255;
                            this.FadeDir = 0;
                            // Type 1 leads to the next logo screen. Otherwise the full game goes
                            // to the intro and the trial version goes straight to the press-start
                            // screen.
                            if (this.type == 1)
                            {
                                this.game.GoToAlleLixLogo();
                            }
                            else if (!Guide.IsTrialMode)
                            {
                                this.game.GoToIntro();
                            }
                            else
                            {
                                this.game.GoToPressStart();
                            }                                
                        }
                        break;
                    }
            }
            return;
        }

        public void Draw(SpriteBatch spritebatch)
        {
            this.game.GraphicsDevice.Clear(Color.Black);
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            if (this.type == 1)
            {
                // The first logo is drawn at an offset on the 1280x720 screen; the second is drawn
                // from the top-left corner.
                spritebatch.Draw(this.logo, new Vector2(128, -24), Color.White);
            }
            else
            {
                spritebatch.Draw(this.logo, Vector2.Zero, Color.White);
            }
            // The overlay is skipped while idle, when FadeAlpha is 0 anyway.
            if (this.FadeDir != 0)
            {
                spritebatch.Draw(this.game.blankTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (int)this.FadeAlpha));
            }
            spritebatch.End();
        }
    }
}
