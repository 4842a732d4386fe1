/*
 * Runs the end-of-level tally: it pauses the game, counts leftover time, station percentage and
 * gems into the player's score, then waits for A. Activate copies the counters and fades in. Two
 * seconds after the fade-in ends, Update drains the counters one step at a time. When the tally
 * ends a blinking prompt appears, and A starts a fade-out whose end unpauses the game and loads
 * the next level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class LevelReviewScreen
    {
        ContentManager Content;
        GemChaseGame game;
        SpriteFont font;
        Texture2D pic;
        float FadeAlpha = 0;
        Color color = new Color(255, 255, 255, 0);
        Color textcolor = Color.Transparent;
        Color textcolor2 = new Color(0,0,255,0);
        Color textcolor3 = new Color(255,0,0,0);
        /// <summary>
        /// Here 1 means fading out and 2 fading in; 0 is idle.
        /// </summary>
        byte FadeDir = 1;
        int PressABlinkTimer = 0; bool ShowAButton = false;
        bool PressAVisible = true; float PressAAlpha = 0;
        SoundEffect ScoreSound;
        SoundEffectInstance ScoreInstance;
        Color PressAColor = new Color(255, 255, 255, 0);

        /// <summary>
        /// Working copies of the level's results, which Update counts down to zero as it adds their
        /// points and Draw shows as they fall.
        /// </summary>
        int Score, TimeLeft, GemsCollected, StationStatus;
        public LevelReviewScreen(ContentManager content, GemChaseGame game, SpriteFont font)
        {
            this.game=game;
            this.font=font;
            Content = content;
            pic = Content.Load<Texture2D>("Textures/LevelReviewScreen");
            ScoreSound = Content.Load<SoundEffect>("Sound/levelreviewscore");
            ScoreInstance = ScoreSound.CreateInstance();
            ScoreInstance.Volume = game.SoundVolume;
        }

        public void Activate()
        {
            Score = game.player.Score;
            // Drops the fraction of the countdown, e.g. 12.9 becomes 12, worth 25 points each.
            TimeLeft = (int)game.TimeCountdown;
            GemsCollected = 0;
            for (int i = 0; i < 6; i++)
            {
                GemsCollected += game.CollectedGems[i];
            }
            StationStatus = game.StationPercentStatus;
            // The prompt waits for this review's tally.
            ShowAButton = false;
            FadeIn();
        }

        public bool IsActive = false;

        public void FadeOut()
        {
            FadeDir = 1;
        }
        public void FadeIn()
        {
            FadeDir = 2;
            IsActive = true;
            game.GameIsPaused = true;
        }

        /// <summary>
        /// Seconds until the next tally step; 0 means the tally has not started. Every step resets
        /// it to a positive value, so steps keep coming every .01 s.
        /// </summary>
        float CalcTimer = 0;

        public void HandleInput(MenuInput input)
        {
            // A does nothing until the tally has finished and the prompt is shown.
            if (ShowAButton)
            {
                switch (input)
                {
                    case MenuInput.miA:
                        FadeOut();
                        break;
                    default:
                        break;
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            int dt = gameTime.ElapsedGameTime.Milliseconds;
            if (CalcTimer > 0)
            {
                // Only one step is taken per Update, so at 60 frames per second this gives about
                // one step per frame.
                CalcTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (CalcTimer <= 0)
                {
                    CalcTimer = .01f;
                    // Time drains first at 25 points, then station percent at 10, then gems at 20,
                    // with a half-second pause when time or station reaches zero by counting down.
                    // E.g. TimeLeft 3, StationStatus 2, GemsCollected 1 adds 75, pauses, adds 20,
                    // pauses, adds 20: 115 in all.
                    if (TimeLeft > 0)
                    {
                        TimeLeft--;
                        game.player.Score += 25;
                        if (TimeLeft == 0) CalcTimer = .5f;
                        // Restarts the sound only when it has stopped, so fast steps don't cut it
                        // off each frame.
                        if (ScoreInstance.State != SoundState.Playing) ScoreInstance.Play();
                    }
                    else if (StationStatus > 0)
                    {
                        StationStatus--;
                        game.player.Score += 10;
                        if (StationStatus == 0) CalcTimer = .5f;
                        if (ScoreInstance.State != SoundState.Playing) ScoreInstance.Play();
                    }
                    else if (GemsCollected > 0)
                    {
                        GemsCollected--;
                        game.player.Score += 20;
                        if (GemsCollected == 0) ShowAButton = true;
                        if (ScoreInstance.State != SoundState.Playing) ScoreInstance.Play();
                    }
                    // A level can end with no gems (a bonus level whose clock ran out), and then
                    // the tally ends here.
                    else ShowAButton = true;
                }
            }

            if (ShowAButton)
            {
                PressABlinkTimer -= dt;
                if (PressABlinkTimer <= 0)
                {
                    // Toggling every second gives a two-second blink cycle.
                    PressABlinkTimer = 1000;
                    PressAVisible = !PressAVisible;
                }

                // Eases PressAAlpha toward its target by .005 of the gap per ms, about 8% per 16
                // ms frame, so the prompt pulses instead of snapping.
                if (PressAVisible) PressAAlpha = MathHelper.Lerp(PressAAlpha, 255, .005f * dt);
                else PressAAlpha = MathHelper.Lerp(PressAAlpha, 0, .005f * dt);
                PressAColor.A = (byte)PressAAlpha;
            }

            switch (FadeDir)
            {
                case 1:
                    // The fade-out also sets PressAColor, overriding the blink so the prompt fades
                    // with everything else.
                    FadeAlpha -= .6f*dt;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                        IsActive = false;
                        // ResetElapsedTime keeps the time spent on this screen from reaching the
                        // next level as one long frame.
                        game.GameIsPaused = false;
                        game.ResetElapsedTime();
                        game.NextLevel();
                    }
                    color.A = (byte)FadeAlpha;
                    textcolor.A = (byte)FadeAlpha;
                    textcolor2.A = (byte)FadeAlpha;
                    textcolor3.A = (byte)FadeAlpha;
                    PressAColor.A = (byte)FadeAlpha;
                    break;
                case 2:
                    FadeAlpha += .6f*dt;
                    if (FadeAlpha >= 255)
                    {
                        // At .6 per ms the fade-in takes about 425 ms; CalcTimer then holds the
                        // finished screen for two seconds before the tally starts.
                        CalcTimer = 2;
                        FadeAlpha = 255;
                        FadeDir = 0;
                    }
                    color.A = (byte)FadeAlpha;
                    textcolor.A = (byte)FadeAlpha;
                    textcolor2.A = (byte)FadeAlpha;
                    textcolor3.A = (byte)FadeAlpha;
                    break;
                default:
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                // NonPremultiplied blending lets the plain alpha in each Color fade the picture
                // and text.
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spritebatch.Draw(pic, Vector2.Zero, color);
                spritebatch.DrawString(font, TimeLeft.ToString(), new Vector2(800, 262), textcolor, 0, Vector2.Zero, .6f, SpriteEffects.None, 0);
                spritebatch.DrawString(font, StationStatus.ToString(), new Vector2(800, 312), textcolor, 0, Vector2.Zero, .6f, SpriteEffects.None, 0);
                spritebatch.DrawString(font, GemsCollected.ToString(), new Vector2(800, 362), textcolor, 0, Vector2.Zero, .6f, SpriteEffects.None, 0);
                // Shows the live score, which the tally raises while this screen is up.
                spritebatch.DrawString(font, game.player.Score.ToString(), new Vector2(800, 440), textcolor2, 0, Vector2.Zero, .7f, SpriteEffects.None, 0);
                spritebatch.DrawString(font, game.LevelCodes[game.ActLevel], new Vector2(570, 537), textcolor3, 0, Vector2.Zero, .6f, SpriteEffects.None, 0);
                if (ShowAButton) spritebatch.Draw(game.m_PressA, new Vector2(750, 495), PressAColor);
                spritebatch.End();
            }
        }
    }
}
