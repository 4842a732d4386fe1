/*
 * Plays a timed, skippable intro sequence and, through OutroScreen, a similar ending sequence.
 * LoadAssets fills two lists with timed sprites and captions and starts the looping song. FadeIn
 * activates the screen and starts the narration. Each Update advances a shared clock in seconds
 * that the sprites and captions receive, circles the background, and steps a fade state. Pressing
 * A, or the clock passing its limit, starts a fade to black that also lowers the audio and, once
 * complete, hands control back to the game and deactivates the screen. Draw layers the background,
 * sprites, a caption strip, captions and the fade overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    internal class IntroScreen
    {
        protected ContentManager Content;
        protected GemChaseGame game;
        protected Texture2D pic;
        protected Texture2D skip;
        internal SpriteFont font;
        /// <summary>
        /// Fade state: 0 idle, 1 fading in from black, 2 fading out to black; Update and Draw
        /// branch on it.
        /// </summary>
        protected byte FadeDir;
        /// <summary>
        /// Opacity of the black overlay in 0..255, where 255 hides the scene fully.
        /// </summary>
        protected float FadeAlpha;
        protected Song IntroSong;

        public bool IsActive;

        protected Vector2 BGPos = Vector2.Zero;
        /// <summary>
        /// Seconds since the sequence began, accumulated in Update and passed to each caption and
        /// sprite.
        /// </summary>
        protected double IntroTime;
        /// <summary>
        /// Angle in radians that drives BGPos around a circle.
        /// </summary>
        protected float BGCircleTimer;
        protected float BGRotation;

        protected List<IntroText> texts = new List<IntroText>();
        protected List<IntroItem> pics = new List<IntroItem>();

        protected SoundEffect speech;
        /// <summary>
        /// Handle to the narration, played on FadeIn and paused, resumed, faded, stopped and
        /// disposed by this class.
        /// </summary>
        protected SoundEffectInstance speechinstance;

        public IntroScreen(ContentManager content, GemChaseGame game, SpriteFont font)
        {
            this.game = game;
            this.font = font;
            Content = content;
            IntroTime = 0;
            // LoadAssets is virtual, so during an OutroScreen's construction this call runs the
            // OutroScreen version, after the fields above are set.
            LoadAssets();
        }

        public virtual void LoadAssets()
        {
            pic = Content.Load<Texture2D>("Models/Environment/coloredstarmap3");
            skip = Content.Load<Texture2D>("Textures/skipintro");

            speech = Content.Load<SoundEffect>("Sound/introspeech");
            speechinstance = speech.CreateInstance();

            //the starfields
            Vector2 pos = Vector2.Zero;
            Vector2 pos2 = Vector2.Zero;
            // Ten star trails, each starting at X 500..2099 and Y -600 and paired with a second
            // point 1750 to the left and 1800 lower; their two times are a random value in 0..60
            // and that value plus 10.
            for (int i = 0; i < 10; i++)
            {
                pos.X = 500 + game.random.Next(1600);
                pos.Y = -600;
                pos2.X = pos.X - 1750;
                pos2.Y = pos.Y + 1800;
                float fadein = 00 + (float)(game.random.NextDouble() * 60);
                float speed = 0.1f + (float)game.random.NextDouble()*0.3f;
                pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/startrail"), fadein, fadein+10, pos, pos2,0.003f, speed, 0, 2.3f));
            }
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroCity"), 12, 28, new Vector2(0, 400), new Vector2(-500, -550), 0.001f, 1.1f, 0.00001f, 0));

            //asteroids
            for (int i = 0; i < 50; i++)
            {
                // Fifty asteroid sprites spread over X 200 left of the screen edge to 1399 and Y
                // 400..699; each second point lies within 50 sideways and 100 below, and their
                // first time falls between 7 and 9.
                pos.X = -200 + game.random.Next(1600);
                pos.Y = 400 + game.random.Next(300);
                pos2.X = pos.X - 50 + game.random.Next(100);
                pos2.Y = pos.Y + game.random.Next(100);
                float fadein = 7 + (float)(game.random.NextDouble() * 2);
                float speed = 0.5f + (float)game.random.NextDouble() * 0.2f;
                pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroKurky1"), fadein, fadein + 13, pos, pos2, 0.001f, speed, 0, 0));
            }

            //ki_spacestation
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroStation"), 30, 40, new Vector2(200, -200), new Vector2(500, 230), 0.002f, 1f, 0, 0));

            //ki_shuttle
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroKurky2"), 48, 60, new Vector2(700, 200), new Vector2(750, 50), 0.001f, 1, 0.00002f, 0));

            //ship
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroShip1"), 52, 60, new Vector2(200,200), new Vector2(300,300), 0.001f, 1, 0, 0));



            //INTRO TEXT
            texts.Add(new IntroText(this, "In a galaxy far far away...", 2,4.5f));
            // The two numbers after each caption are times that rise down the list, so captions
            // appear one after another.
            texts.Add(new IntroText(this, "a friendly alien race called \"kipsy\" built their empire...",5f,9f));
            texts.Add(new IntroText(this, "for a long time they lived without any problems...",9.5f, 13.5f));
            texts.Add(new IntroText(this, "they built big cities that needed very much power...", 14f ,20f));
            texts.Add(new IntroText(this, "so they developed a mechanism to gain the power from space gem portals...", 20.5f ,27.5f));

            texts.Add(new IntroText(this, "at several locations in their galaxy they built space stations that", 30f ,34f));
            texts.Add(new IntroText(this, "converted the gems power to be used for power supply of the cities", 34.5f , 38.5f));

            texts.Add(new IntroText(this, "But from time to time the stations stop working and need some assistance", 41f , 45.5f));
            texts.Add(new IntroText(this, "This is where our hero, Captain. James T. Kurky, jumps into the story.", 46f, 52f));
            texts.Add(new IntroText(this, "Jumping into his high tech space shuttle he turns on the music", 52.5f, 57f));
            texts.Add(new IntroText(this, "and flies into the big wide universe to safe his homeworld...", 57.5f,67f));

            //song
            IntroSong = Content.Load<Song>("Sound/intro");
            //play songs
            MediaPlayer.Stop();
            // The song loops at full volume; only the fade-out in Update lowers it.
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 1f;
            MediaPlayer.Play(IntroSong);
        }

        /// <summary>
        /// Only sets the state; Update does the fading, the audio ramp and the hand-off.
        /// </summary>
        public void FadeOut()
        {
            FadeDir = 2;
        }

        public void FadeIn()
        {
            // Game.ResetElapsedTime keeps loading time out of the next frame's elapsed time, so
            // the first Update doesn't jump the clock or the fade forward.
            game.ResetElapsedTime();
            FadeDir = 1;
            // Starting at 255 means the scene begins fully black and clears in about 1.3 s (255 /
            // 0.2 per ms).
            FadeAlpha = 255;
            IsActive = true;
            speechinstance.Play();
        }

        public void HandleInput(MenuInput input)
        {
            // Only A has an effect; it skips straight to the fade-out.
            switch (input)
            {
                case MenuInput.miA:
                    FadeOut();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both branches key on the narration's state, so the music is paused and resumed together
        /// with it; once the narration has stopped, focus changes leave the music playing.
        /// </summary>
        public void CheckSoundOutput()
        {
            //pause audio if not active, resume if active
            if (!game.IsActive && speechinstance.State == SoundState.Playing)
            {
                speechinstance.Pause();
                MediaPlayer.Pause();
                
            }
            else if (game.IsActive && speechinstance.State == SoundState.Paused)
            {
                speechinstance.Resume();
                MediaPlayer.Resume();
            }
        }

        public void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            CheckSoundOutput();

            // e is the Milliseconds component of the frame time, used for the fade and background
            // motion, while IntroTime adds the full TotalSeconds.
            int e = gameTime.ElapsedGameTime.Milliseconds;
            IntroTime += gameTime.ElapsedGameTime.TotalSeconds;

            BGCircleTimer += 0.0001f * e;
            BGRotation += 0.0001f * e;
            // BGPos circles (640, 360) with radius 100; at 0.0001 rad per ms a full turn takes
            // about 63 s.
            BGPos.X = 640 + (float)Math.Cos(BGCircleTimer) * 100;
            BGPos.Y = 360 + (float)Math.Sin(BGCircleTimer) * 100;

            //once intro started it ends after 65 seconds automatically
            if (IntroTime >65)
            {
                // Runs each frame after 65 s and only keeps FadeDir at 2; the fade itself still
                // takes about 1.3 s.
                FadeOut();
            }

            switch (FadeDir)
            {
                case 1: //fading in
                    // At 0.2 per ms a 16 ms frame lowers the overlay by 3.2, clamped at 0 where
                    // the fade-in ends.
                    FadeAlpha -= 0.2f * e;
                    if (FadeAlpha < 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                    }
                    break;
                case 2: //fading out
                    FadeAlpha += 0.2f * e;
                    // Audio follows the overlay inversely: FadeAlpha 127.5 gives volume 0.5, and
                    // the narration copies the music volume.
                    MediaPlayer.Volume = 1-FadeAlpha / 255;
                    speechinstance.Volume = MediaPlayer.Volume;
                    if (FadeAlpha > 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
                        // The narration is stopped and released before GoToPressStart; clearing
                        // IsActive then makes later Update and Draw calls return at once.
                        speechinstance.Stop();
                        speechinstance.Dispose();
                        game.GoToPressStart();
                        IsActive = false;
                    }
                    break;
                default:
                    break;
            }

            for (int i = 0; i < texts.Count; i++)
                texts[i].Update(gameTime, IntroTime);

            for (int i = 0; i < pics.Count; i++)
                pics[i].Update(gameTime, IntroTime);

        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                // The origin (1024, 1024) is the texture point placed at BGPos, so the background
                // image moves around the circle with it; rotation stays 0.
                spritebatch.Draw(pic, BGPos, null, Color.White, 0f, new Vector2(1024f, 1024f), 1f, SpriteEffects.None, 0.0f);

                for (int i = 0; i < pics.Count; i++)
                    pics[i].Draw(spritebatch);

                // A translucent white band (alpha 180) across y 582..614 behind the captions.
                spritebatch.Draw(game.blankTexture, new Rectangle(0, 582, 1280, 33), new Color(255, 255, 255, 180));

                for (int i = 0; i < texts.Count; i++)
                    texts[i].Draw(spritebatch);

                spritebatch.Draw(skip, new Vector2(880, 610), Color.White);

                // The black overlay is drawn last so it covers everything, and only while a fade
                // runs.
                if (FadeDir != 0)
                    spritebatch.Draw(game.blankTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (int)FadeAlpha));
                spritebatch.End();
            }
        }
    }

    /// <summary>
    /// Reuses IntroScreen's fields and drawing layout for the ending, with its own assets, a 45 s
    /// limit, no narration or skip image, and music scaled by game.MusicVolume.
    /// </summary>
    internal class OutroScreen:IntroScreen
    {
        public OutroScreen(ContentManager content, GemChaseGame game, SpriteFont font):base(content,game,font)
        {

        }

        /// <summary>
        /// Runs from the base constructor and replaces the base loading entirely, so no narration
        /// or skip texture is loaded.
        /// </summary>
        public override void LoadAssets()
        {
            pic = Content.Load<Texture2D>("Models/Environment/coloredstarmap2");

            //the starfields
            Vector2 pos = Vector2.Zero;
            Vector2 pos2 = Vector2.Zero;
            for (int i = 0; i < 10; i++)
            {
                pos.X = 500 + game.random.Next(1600);
                pos.Y = -600;
                pos2.X = pos.X - 1750;
                pos2.Y = pos.Y + 1800;
                float fadein = 00 + (float)(game.random.NextDouble() * 60);
                float speed = 0.1f + (float)game.random.NextDouble() * 0.3f;
                pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/startrail"), fadein, fadein + 10, pos, pos2, 0.003f, speed, 0, 2.3f));
            }
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroCity"), 12, 28, new Vector2(0, 400), new Vector2(-500, -550), 0.001f, 1.1f, 0.00001f, 0));

            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/GemWin"), 3, 15, new Vector2(0, -200), new Vector2(200, 130), 0.001f, 1, 0.000001f, 0));


            //ship
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroKurky2"), 30, 60, new Vector2(400, 0), new Vector2(750, 50), 0.001f, 1, 0.00002f, 0));
            pics.Add(new IntroItem(this, Content.Load<Texture2D>("Textures/Title/IntroShip1"), 52, 60, new Vector2(200, 200), new Vector2(300, 300), 0.001f, 1, 0, 0));

            //OUTRO TEXT
            texts.Add(new IntroText(this, "After finding a giant power gem, Captain Kurky returned home.", 2, 5.5f));
            texts.Add(new IntroText(this, "The kipsy-scientists were very happy with that discovery.", 6f, 10f));
            texts.Add(new IntroText(this, "They found out that the power of this gem is unlimited and so they", 10.5f, 14.5f));
            texts.Add(new IntroText(this, "would never ever have problems to get enough electricity for their cities.", 15f, 21f));
            texts.Add(new IntroText(this, "Captain Kurky was promoted to the leader of Kipsy-Exploration-Unit", 21.5f, 27.5f));

            texts.Add(new IntroText(this, "With this, a dream of Captain Kurky came true.", 30f, 34f));
            texts.Add(new IntroText(this, "And he lived happily ever after!", 34.5f, 45.5f));

            //song
            IntroSong = Content.Load<Song>("Sound/intro");
            //play songs
            MediaPlayer.Stop();
            MediaPlayer.IsRepeating = true;
            // Starts at the player's music volume rather than full volume; the fade-out scales
            // from this same setting.
            MediaPlayer.Volume = game.MusicVolume;
            MediaPlayer.Play(IntroSong);
            IntroTime = 0;
        }

        /// <summary>
        /// These new methods hide rather than override the base ones, so they run only when called
        /// through an OutroScreen-typed reference; through an IntroScreen reference the base
        /// versions run.
        /// </summary>
        public new void FadeOut()
        {
            FadeDir = 2;
        }

        /// <summary>
        /// Unlike the base FadeIn, plays no narration.
        /// </summary>
        public new void FadeIn()
        {
            game.ResetElapsedTime();
            FadeDir = 1;
            FadeAlpha = 255;
            IsActive = true;
        }

        public new void HandleInput(MenuInput input)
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

        /// <summary>
        /// Calls no CheckSoundOutput, since the outro has no narration instance.
        /// </summary>
        public new void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            int e = gameTime.ElapsedGameTime.Milliseconds;
            IntroTime += gameTime.ElapsedGameTime.TotalSeconds;

            BGCircleTimer += 0.0001f * e;
            BGRotation += 0.0001f * e;
            BGPos.X = 640 + (float)Math.Cos(BGCircleTimer) * 100;
            BGPos.Y = 360 + (float)Math.Sin(BGCircleTimer) * 100;

            //once outro started it ends after 45 seconds automatically
            if (IntroTime > 45)
            {
                FadeOut();
            }

            switch (FadeDir)
            {
                case 1: //fading in
                    FadeAlpha -= 0.2f * e;
                    if (FadeAlpha < 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                    }
                    break;
                case 2: //fading out
                    FadeAlpha += 0.2f * e;
                    // Volume falls from MusicVolume to 0 with the overlay; for example MusicVolume
                    // 0.8 at FadeAlpha 127.5 gives 0.4.
                    MediaPlayer.Volume = (1 - FadeAlpha / 255) * game.MusicVolume;
                    if (FadeAlpha > 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
                        // Returns to the menu with the high-score check's result instead of going
                        // to the press-start screen.
                        game.BackToMenu(game.CheckHighScore());
                        IsActive = false;
                    }
                    break;
                default:
                    break;
            }

            for (int i = 0; i < texts.Count; i++)
                texts[i].Update(gameTime, IntroTime);

            for (int i = 0; i < pics.Count; i++)
                pics[i].Update(gameTime, IntroTime);

        }

        /// <summary>
        /// Same layers as the base Draw, minus the skip image.
        /// </summary>
        public new void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                spritebatch.Draw(pic, BGPos, null, Color.White, 0f, new Vector2(1024f, 1024f), 1f, SpriteEffects.None, 0.0f);

                for (int i = 0; i < pics.Count; i++)
                    pics[i].Draw(spritebatch);

                spritebatch.Draw(game.blankTexture, new Rectangle(0, 582, 1280, 33), new Color(255, 255, 255, 180));

                for (int i = 0; i < texts.Count; i++)
                    texts[i].Draw(spritebatch);

                if (FadeDir != 0)
                    spritebatch.Draw(game.blankTexture, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, (int)FadeAlpha));
                spritebatch.End();
            }
        }
    }
}
