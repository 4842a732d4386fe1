/*
 * Provides screen-space score pops, a fading caption for the intro screen, and a trial upsell
 * screen. ScoreParticleManager keeps a pool of ScoreParticle objects: LoadContent fills it with 20
 * and loads the sprite sheet, AddScoreParticle moves one into the live list, and Update returns
 * finished ones to the pool and drops finished emitters. Each ScoreParticle flies toward a fixed
 * point on screen and adds its value to the game score when it arrives. IntroText and TeaserScreen
 * each fade an alpha between 0 and 255 at 0.3 per millisecond, so a full fade takes about 850 ms.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    class ScoreParticleManager
    {
        private Texture2D ParticleTex;
        internal GemChaseGame Game;

        /// <summary>
        /// Live particles; the retired list below holds instances that new pops reuse while any
        /// remain.
        /// </summary>
        private List<ScoreParticle> particles = new List<ScoreParticle>();
        private List<ScoreParticle> retiredparticles = new List<ScoreParticle>();

        private List<ScoreParticleEmitter> emitters = new List<ScoreParticleEmitter>();

        /// <summary>
        /// The centre of a 128 by 128 cell of the sprite sheet, so particles rotate and scale about
        /// their middle.
        /// </summary>
        private Vector2 origin = new Vector2(64, 64);

        public ScoreParticleManager(GemChaseGame game)
        {
            Game = game;
        }

        public void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            ParticleTex = content.Load<Texture2D>("Textures\\ScoreParticles");

            // The pool starts with 20. It grows in AddScoreParticle when empty and never shrinks,
            // since finished particles return to it.
            for (int i = 0; i < 20; i++)
                retiredparticles.Add(new ScoreParticle(Game));
        }

        public void AddScoreParticle(Vector2 position, int value)
        {
            if (retiredparticles.Count > 0)
            {
                retiredparticles[0].Reset(position, value);
                particles.Add(retiredparticles[0]);
                retiredparticles.RemoveAt(0);
            }
            else
            {
                // With the pool empty, a new particle is added and then taken through the same
                // path as a reused one.
                retiredparticles.Add(new ScoreParticle(Game));
                retiredparticles[0].Reset(position, value);
                particles.Add(retiredparticles[0]);
                retiredparticles.RemoveAt(0);
            }
        }

        public void AddScoreParticleEmitter(Vector3 position, int value)
        {
            emitters.Add(new ScoreParticleEmitter(this, position, value));
        }

        public void Update(int ms)
        {
            // Both loops run backwards, so RemoveAt never shifts an entry that has not been
            // visited yet.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                particles[i].Update(ms);
                if (!particles[i].IsActive)
                {
                    retiredparticles.Add(particles[i]);
                    particles.RemoveAt(i);
                }
            }

            for (int i = emitters.Count - 1; i >= 0; i--)
            {
                emitters[i].Update(ms);
                if (!emitters[i].IsActive)
                {
                    emitters.RemoveAt(i);
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // LoadContent must have run first, since ParticleTex is only set there.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                spriteBatch.Draw(ParticleTex, particles[i].position, particles[i].sourceRect, Color.White, particles[i].Rotation, origin, particles[i].Scale, SpriteEffects.None, 0.0f);
            }
            spriteBatch.End();            
        }


    }

    class IntroText
    {
        private IntroScreen owner;

        internal float ShowUpTime;
        internal float VanishTime;
        private Vector2 pos ;

        private byte FadeDir;
        private float FadeAlpha;

        private string text;
        private Color color = Color.White;

        public IntroText(IntroScreen Owner, string text,  float showuptime, float vanishtime)
        {
            owner = Owner;
            this.text = text;
            ShowUpTime = showuptime;
            VanishTime = vanishtime;

            // Places the middle of the text at (640, 600).
            pos = new Vector2(640, 600) - owner.font.MeasureString(text) / 2.0f;
        }


        public void Update(GameTime gameTime, double time)
        {
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            // The vanish check runs second, so once both times have passed it wins. A finished
            // fade-in resets FadeDir to 0, this line sets it back to 1, and the next test sets 2
            // in the same call.
            if (time > ShowUpTime && FadeDir != 1)
            {
                FadeDir = 1;
            }

            if (time > VanishTime && FadeDir != 2)
            {
                FadeDir = 2;
            }

            switch (FadeDir)
            {
                case 1:
                    // Alpha climbs 0.3 per millisecond; a 16 ms frame adds 4.8, and the value
                    // clamps at 255.
                    FadeAlpha += (0.3f * ms);
                    if (FadeAlpha >= 255.0f)
                    {
                        FadeAlpha = 255.0f;
                        FadeDir = 0;
                    }
                    break;
                case 2:
                    FadeAlpha -= (0.3f * ms);
                    if (FadeAlpha <= 0.0f)
                    {
                        FadeAlpha = 0.0f;
                        FadeDir = 0;
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (FadeAlpha > 0)
            {
                // Draws dark red text whose alpha follows FadeAlpha.
                spritebatch.DrawString(owner.font, text, pos,
                    new Color(50, 0, 0, (int)FadeAlpha));
            }
        }

    }

    class TeaserScreen
    {
        private GemChaseGame game;
        private Texture2D pic;

        private byte FadeDir;
        private float FadeAlpha;

        public bool IsActive;

        public TeaserScreen(Microsoft.Xna.Framework.Content.ContentManager content, GemChaseGame game)
        {
            this.game = game;

            pic = content.Load<Texture2D>("Textures/Title/UnlockTeaser");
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

        public void HandleInput(MenuInput input)
        {
            switch (input)
            {
                case MenuInput.miY:
                    // The marketplace opens only when the player at game.playerindex is allowed to
                    // buy.
                    if (PlayerIndexExtensions.CanBuyGame(game.playerindex))
                    {
                       Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(game.playerindex);                       
                    }
                    break;
                case MenuInput.miB:
                    FadeOut();
                    break;
            }
        }


        public void Update(GameTime gameTime)
        {
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            // Once the game is no longer a trial, the teaser hides, even in the middle of a fade.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                IsActive = false;

            switch (FadeDir)
            {
                case 1:
                    FadeAlpha += (0.3f * ms);
                    if (FadeAlpha >= 255.0f)
                    {
                        FadeAlpha = 255.0f;
                        FadeDir = 0;
                    }
                    break;
                case 2:
                    FadeAlpha -= (0.3f * ms);
                    if (FadeAlpha <= 0.0f)
                    {
                        FadeAlpha = 0.0f;
                        FadeDir = 0;
                        // Finishing the fade-out quits the game, so pressing B on this screen
                        // exits.
                        game.Exit();
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                spritebatch.Draw(pic, new Vector2(0, 0),
                    new Color(255, 255, 255, (int)FadeAlpha));
            }
        }

    }

    class ScoreParticle
    {
        internal int value;
        private int texid;
        internal Rectangle sourceRect;
        internal Vector2 position;
        private Vector2 destPosition;

        internal bool IsActive = true;
        private float LerpFactor;

        internal float Rotation;
        internal float Scale;

        private float dist;
        private GemChaseGame game;

        public ScoreParticle(GemChaseGame game)
        {
            // Every particle flies to this fixed screen point.
            destPosition = new Vector2(980.0f, 135f);
            this.game = game;
        }

        public void Reset(Vector2 Position, int Value)
        {
            LerpFactor = 0.0f;
            value = Value;
            // Only 1, 5, 10 and 25 pick a sheet column; any other value keeps the previous texid,
            // which starts at 0.
            switch (value)
            {
                case 1:
                    texid = 0;
                    break;
                case 5:
                    texid = 1;
                    break;
                case 10:
                    texid = 2;
                    break;
                case 25:
                    texid = 3;
                    break;
            }
            position = Position;
            // The starting distance, used by Update to size the particle by how far along its
            // flight it is.
            dist = Vector2.Distance(position, destPosition);
            sourceRect = new Rectangle(texid * 128, 0, 128, 128);

            IsActive = true;
        }

        public void Update(int ms)
        {
            if (!IsActive)
                return;
            // Lerping the current position by a growing factor makes the flight accelerate. With
            // 16 ms frames the factor is 0.00048, then 0.00096, and so on, each applied to the
            // distance still left.
            LerpFactor += (0.00003f * ms);
            Vector2.Lerp(ref position, ref destPosition, LerpFactor, out position);
            Rotation += 0.003f * ms;

            float curdist = Vector2.Distance(position, destPosition);
            // Scale follows a sine arch over the flight: 0.2 at the start (ratio 1), 0.8 halfway
            // (ratio 0.5), and back toward 0.2 on arrival.
            Scale = 0.2f + 0.6f * (float)Math.Sin(Math.PI * (curdist / dist));

            // The score is added only here, when the particle comes within half a pixel of its
            // target.
            if (curdist < 0.5f)
            {
                IsActive = false;
                game.AddScore(value);
            }
        }

    }
}
