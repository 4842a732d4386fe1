/*
 * Shows the high-score overlay for the title screen, fading a backdrop and text in and out while
 * crossfading the music. FadeIn loads scores from disc only when a gamer is signed in, then starts
 * fading in and sets IsActive. Update moves FadeAlpha 0.3 per millisecond while scaling
 * MusicVolume. At full opacity it loops the credits song. At zero it deactivates and calls
 * Owner.StartMusic. Draw uses FadeAlpha as the alpha of every element.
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
    class HighScoreScreen
    {
        ContentManager Content;
        GemChaseGame game;
        Titlescreen Owner;
        /// <summary>
        /// Starts true and is cleared only in FadeIn, so after one signed-in visit the login hint
        /// stays hidden.
        /// </summary>
        bool ShowNotLoggedIn = true;
        Texture2D pic;
        SpriteFont font;

        /// <summary>
        /// 0 means no fade, 1 fading in, 2 fading out; Update returns at once on 0.
        /// </summary>
        byte FadeDir;
        /// <summary>
        /// Kept within 0 to 255 by the clamps in Update, matching a color alpha byte.
        /// </summary>
        float FadeAlpha;
        Song CreditsSong;

        public bool IsActive;

        public HighScoreScreen(ContentManager content, GemChaseGame game, Titlescreen owner, SpriteFont font)
        {
            this.game = game;
            this.font = font;
            Content = content;
            Owner = owner;
            pic=Content.Load<Texture2D>("Textures/Title/HighScoreScreen");
            CreditsSong = Content.Load<Song>("Sound/Creditssong");
        }

        public void FadeOut()
        {
            FadeDir = 2;
        }

        public void FadeIn()
        {
            // The count check runs before indexing by game.playerindex; with nobody signed in, no
            // scores load and the login hint stays.
            if (Gamer.SignedInGamers.Count > 0)
                if (Gamer.SignedInGamers[game.playerindex] != null)
                {
                    game.LoadHighscoresFromDisc();
                    ShowNotLoggedIn = false;
                }
            FadeDir = 1;
            IsActive = true;
        }

        public void Update(GameTime gameTime)
        {
            int msecs = gameTime.ElapsedGameTime.Milliseconds;
            switch (FadeDir)
            {
                #region NoFade
                case 0:
                    return;
                #endregion
                #region FadeIn
                case 1:
                    // At 0.3 per millisecond a full fade from 0 to 255 takes 850 ms, e.g. 4.8 per
                    // 16 ms frame, while the playing song's volume falls from MusicVolume to
                    // silence.
                    FadeAlpha += 0.3f * msecs;
                    MediaPlayer.Volume = (1f - FadeAlpha / 255f) * game.MusicVolume;
                    if (FadeAlpha >= 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
                        // The current song is stopped before the looping credits song starts at
                        // full music volume.
                        MediaPlayer.Stop();
                        MediaPlayer.IsRepeating = true;
                        MediaPlayer.Volume =1*game.MusicVolume;
                        MediaPlayer.Play(CreditsSong);
                    }
                    break;
                #endregion
                #region FadeOut
                case 2:
                    FadeAlpha -= 0.3f * msecs;
                    // Mirrors the fade-in, so the credits song quiets as the screen fades until
                    // the owner restarts its own music.
                    MediaPlayer.Volume = (FadeAlpha / 255f)*game.MusicVolume;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;
                        IsActive = false;
                        Owner.StartMusic();
                    }
                    break;
                #endregion
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                spritebatch.Draw(pic, new Vector2(75, 0), new Color(255, 255, 255, (int)(FadeAlpha)));

                if (ShowNotLoggedIn)
                {
                    spritebatch.DrawString(font, "You need to log in with your profile", new Vector2(270, 300), new Color(0, 0, 0, (int)FadeAlpha));
                    spritebatch.DrawString(font, "in order to load the high scores", new Vector2(270, 360), new Color(0, 0, 0, (int)FadeAlpha));
                }
                else
                {
                    for(int i=0;i<game.Highscores.Count;i++)
                    {
                        // Rank, level and score are right-aligned by subtracting their measured
                        // width from x 270, 600 and 738; rows are 29 pixels apart from y 200.
                        spritebatch.DrawString(font, (i+1).ToString(), new Vector2(270 - font.MeasureString((i + 1).ToString()).X, 200 + i * 29), new Color(0, 0, 0, (int)FadeAlpha));
                        spritebatch.DrawString(font, game.Highscores[i].Name, new Vector2(337, 200 + i * 29), new Color(0, 0, 0, (int)FadeAlpha));
                        spritebatch.DrawString(font, game.Highscores[i].Level.ToString(), new Vector2(600 - font.MeasureString(game.Highscores[i].Level.ToString()).X, 200 + i * 29), new Color(0, 0, 0, (int)FadeAlpha));
                        spritebatch.DrawString(font, game.Highscores[i].Score.ToString(), new Vector2(738 - font.MeasureString(game.Highscores[i].Score.ToString()).X, 200 + i * 29), new Color(0, 0, 0, (int)FadeAlpha));
                    }
                }
            }
        }
    }
}
