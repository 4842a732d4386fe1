/*
 * Lets the player spell a name for the current score one character at a time, then stores that
 * score in the saved high-score table. FadeIn starts a fade-in and plays the speech clip, and when
 * Update finishes that fade it loads the name from game.ActScore. HandleInput acts only while no
 * fade runs: up and down cycle a pending character, A appends it, B deletes the last one, and Back
 * or Start write the name back and start the fade-out. When the fade-out ends, Update inserts the
 * score, fades in the high-score screen and deactivates this one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GemChase
{
    class EnterNameScreen
    {
        ContentManager Content;
        GemChaseGame game;
        Texture2D pic;
        Titlescreen Owner;
        SpriteFont font;

        //animation and menu
        byte FadeDir;
        /// <summary>
        /// Opacity from 0 to 255, driven by FadeDir (0 idle, 1 fading in, 2 fading out). It changes
        /// by 0.3 per millisecond, so a full fade takes about 850 ms.
        /// </summary>
        float FadeAlpha;
        SoundEffect MenuMove, MenuChoose;
        SoundEffect HighscoreSpeech;
        public bool IsActive;

        //menu entries
        List<MenuEntry> MenuEntrys = new List<MenuEntry>();
        float MessageTimer;
        Color MessageColor = Color.Red;

        //name
        string Name = "";
        /// <summary>
        /// The character offered but not yet appended; Draw shows it after Name so the player sees
        /// what A will add.
        /// </summary>
        string NewLetter = " ";
        /// <summary>
        /// Repeat delay for up and down: set to 5 after each step and reduced by 0.1 per
        /// millisecond in Update, so held input changes the letter at most once every 50 ms.
        /// </summary>
        float NextLetterTimer;
        int LetterIndex;
        /// <summary>
        /// 37 entries: index 0 is a space, 1 to 26 are letters and 27 to 36 are digits. PrevLetter
        /// and NextLetter wrap at index 36, so this length and those bounds must change together.
        /// </summary>
        string[] AllowedChars = {" ", "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0"};

        public EnterNameScreen(ContentManager content, GemChaseGame game, Titlescreen owner, SpriteFont font)
        {
            this.game = game;
            this.font = font;

            Content = content;
            Owner = owner;

            pic = Content.Load<Texture2D>("Textures/Title/EnterNameScreen");
            MenuChoose = Content.Load<SoundEffect>(@"Sound/enter");
            MenuMove = Content.Load<SoundEffect>(@"Sound/menuchose");
            HighscoreSpeech = Content.Load<SoundEffect>(@"Sound/highscore");

            // Name is loaded again when a fade-in completes, so later changes to
            // game.ActScore.Name are still picked up.
            Name = game.ActScore.Name;
        }

        private void InsertHighScore()
        {
            game.LoadHighscoresFromDisc();
            game.Highscores.Add(game.ActScore);
            game.Highscores.Sort(CompareScore);
            game.SaveHighscoresToDisc();
        }

        /// <summary>
        /// Sorts by Score from highest to lowest. For example, x = 500 and y = 800 returns 1, so x
        /// goes after y. Equal scores return 0, and List.Sort is not stable, so ties keep no fixed
        /// order.
        /// </summary>
        private static int CompareScore(HighscoreEntry x, HighscoreEntry y)
        {
            if (x.Score < y.Score)
            {
                return 1;
            }
            else if (y.Score < x.Score)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        private void PrevLetter()
        {
            // Stepping back from index 0 (the space) wraps to index 36, the last digit.
            LetterIndex--;
            if (LetterIndex < 0) LetterIndex = 36;
            NewLetter = AllowedChars[LetterIndex];

            MenuMove.Play(game.SoundVolume, 0, 0);
        }

        private void NextLetter()
        {
            LetterIndex++;
            if (LetterIndex > 36) LetterIndex = 0;
            NewLetter = AllowedChars[LetterIndex];

            MenuMove.Play(game.SoundVolume, 0, 0);
        }

        public void FadeOut()
        {
            FadeDir = 2;
        }

        public void FadeIn()
        {
            FadeDir = 1;
            IsActive = true;
            HighscoreSpeech.Play(game.SoundVolume, 0, 0);
        }

        public void HandleInput(MenuInput input)
        {
            // Input is ignored during a fade. This stops a second Back or Start from restarting
            // the fade-out, and stops editing before the fade-in has loaded the name.
            if (FadeDir != 0)
                return;

            switch (input)
            {
                case MenuInput.miUp:
                    if (NextLetterTimer <= 0)
                    {
                        NextLetter();
                        NextLetterTimer = 5;
                    }
                    break;

                case MenuInput.miDown:
                    if (NextLetterTimer <= 0)
                    {
                        PrevLetter();
                        NextLetterTimer = 5;
                    }
                    break;

                case MenuInput.miA:
                    // Names are capped at 11 characters. When the name is full, A still resets the
                    // pending character and plays the sound, but appends nothing.
                    if (Name.Length < 11)
                    {
                        Name += NewLetter;
                    }

                    // After each append the pending choice resets to index 1 rather than 0, so the
                    // next character starts at "a" instead of a space.
                    NewLetter = AllowedChars[1];
                    LetterIndex = 1;
                    MenuChoose.Play(game.SoundVolume, 0, 0);
                    break;

                case MenuInput.miB:
                    // B on an empty name does nothing.
                    if (Name.Length > 0)
                    {
                        Name = Name.Remove(Name.Length - 1, 1);
                    }
                    break;

                case MenuInput.miBack:
                    {
                        // Back and Start behave the same. Both keep the edited name without the
                        // pending character and start the fade-out, so the score is saved either
                        // way.
                        game.ActScore.Name = Name;
                        FadeOut();
                    }
                    break;

                case MenuInput.miStart:
                    {
                        game.ActScore.Name = Name;
                        FadeOut();
                    }
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            int msecs = gameTime.ElapsedGameTime.Milliseconds;

            //update
            for (int i = 0; i < MenuEntrys.Count; i++)
            {
                MenuEntrys[i].Update(gameTime, FadeAlpha);
            }

            if (MessageTimer > 0)
                MessageTimer -= 0.1f * msecs;
            if (NextLetterTimer > 0)
                NextLetterTimer -= 0.1f * msecs;

            switch (FadeDir)
            {
                default:
                    break;

                case 1:
                    FadeAlpha += 0.3f * msecs;
                    if (FadeAlpha >= 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;

                        // Fade-in has finished: the name from the current score replaces anything
                        // typed into Name before.
                        Name = game.ActScore.Name;
                    }
                    break;

                case 2:
                    FadeAlpha -= 0.3f * msecs;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;

                        // Loads the table, adds the score, sorts it best first and saves it.
                        InsertHighScore();

                        // The high-score screen fades in only after the score has been inserted
                        // and saved.
                        game.titlescreen.highscorescreen.FadeIn();

                        IsActive = false;
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                // Background and text share the fade alpha, so they appear and vanish together.
                Color col = new Color(255, 255, 255, (int)FadeAlpha);

                spritebatch.Draw(pic, new Vector2(0, 0), col);
                spritebatch.DrawString(font, Name + NewLetter, new Vector2(207, 372), col);
            }
        }
    }
}
