/*
 * Shows a loading image with a random picture and tip over a black fade, then hands off to the
 * game. The screen starts fading in from black (FadeDir 1). Once idle (FadeDir 0), it blinks a
 * "press A" prompt if ShowPressA has been set, and otherwise spins a loading icon. Pressing A
 * while the prompt is shown starts a fade back to black (FadeDir 2), and the end of that fade
 * calls game.StartGame. Update drives the fade state, while Draw advances the icon spin and paints
 * the black overlay whenever a fade is in progress.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class LoadingScreen
    {
        ContentManager Content;
        GemChaseGame game;

        Texture2D screen;
        Texture2D tip;
        Texture2D loadingicon;

        float PressAAlpha;
        bool PressAVisible = true;
        /// <summary>
        /// Milliseconds left before the prompt toggles between fading in and fading out.
        /// </summary>
        int PressABlinkTimer = 1000;

        float rotation;
        Color pressAColor = new Color(255, 255, 255, 0);
        float rotationTimer;

        public bool ShowPressA;

        /// <summary>
        /// 1 fades in from black, 2 fades out to black and then starts the game, and 0 means no
        /// fade.
        /// </summary>
        public byte FadeDir = 1;
        float FadeAlpha = 255;

        public LoadingScreen(ContentManager content, GemChaseGame game)
        {
            this.game = game;
            Content = content;
            // Unloading first releases everything this content manager previously loaded before
            // the loading-screen textures are loaded.
            Content.Unload();
            // Random.Next(4) returns 0..3, so the asset suffix is 1..4; the tip suffix below is
            // likewise 1..5.
            screen = Content.Load<Texture2D>("Textures/LoadingScreen"+(game.random.Next(4)+1));
            tip = Content.Load<Texture2D>("Textures/Title/Tip" + (game.random.Next(5) + 1));
            loadingicon = Content.Load<Texture2D>("Textures/loadingicon");
        }

        public void FadeOut()
        {
            FadeDir = 2;
        }

        /// <summary>
        /// Only A is handled, and only once the prompt is visible; pressing it during the fade-in
        /// also switches straight to fading out from the current darkness.
        /// </summary>
        public void HandleInput(MenuInput input)
        {
            switch (input)
            {
                case MenuInput.miA:
                    if (ShowPressA)
                    {
                        FadeOut();
                    }
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            int msec = gameTime.ElapsedGameTime.Milliseconds;
            switch (FadeDir)
            {
                case 0:
                    if (this.ShowPressA)
                    {
                        // Every 1000 ms the target flips, so the prompt alternates between easing
                        // toward fully visible and fully hidden.
                        PressABlinkTimer -= msec;
                        if (PressABlinkTimer <= 0)
                        {
                            PressABlinkTimer = 1000;
                            PressAVisible = !PressAVisible;
                        }
                        if (PressAVisible)
                        {
                            // Eases a fraction of the remaining distance each frame; at 16 ms the
                            // factor is 0.08, so alpha moves 8% closer to the target.
                            PressAAlpha = MathHelper.Lerp(PressAAlpha, 255, 0.005f * msec);
                        }
                        else
                        {
                            PressAAlpha = MathHelper.Lerp(PressAAlpha, 0, 0.005f * msec);
                        }
                        pressAColor.A = (byte)PressAAlpha;
                    }
                    break;
                case 1:
                    // At 0.3 per millisecond, a full fade between 255 and 0 takes 850 ms.
                    FadeAlpha -= 0.3f * msec;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                    }
                    break;
                case 2:
                    FadeAlpha += 0.3f * msec;
                    if (FadeAlpha >= 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
                        game.StartGame();
                    }
                    // Music volume follows FadeAlpha, reaching game.MusicVolume when the screen is
                    // fully black.
                    MediaPlayer.Volume = FadeAlpha / 255 * game.MusicVolume;
                    break;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spritebatch)
        {
            // The timer gains 0.001 per millisecond and resets past 0.05, so roughly every 50 ms
            // the icon jumps 45 degrees, giving a stepped spin.
            rotationTimer += 0.001f * gameTime.ElapsedGameTime.Milliseconds;
            if (rotationTimer > 0.05f)
            {
                rotationTimer = 0;
                rotation += MathHelper.PiOver4;
            }

            game.GraphicsDevice.Clear(Color.Black);
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spritebatch.Draw(screen, new Vector2(0, 0), Color.White);
            spritebatch.Draw(tip, new Vector2(100, 200), null, new Color(255, 255, 255, 200), 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
            if (ShowPressA)
            {
                spritebatch.Draw(game.m_PressA, new Vector2(750, 520), pressAColor);
            }
            else
            {
                // Rotates about the point (64, 64) of the icon texture.
                spritebatch.Draw(loadingicon, new Vector2(1050, 600), null, new Color(255, 255, 255, 255), rotation, new Vector2(64, 64), 1, SpriteEffects.None, 0);
            }
            if (FadeDir != 0)
            {
                // The black overlay uses FadeAlpha as its opacity and is drawn only while a fade
                // is running.
                spritebatch.Draw(game.blankTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (int)FadeAlpha));
            }
            spritebatch.End();
        }
    }
}
