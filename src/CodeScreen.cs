/*
 * Runs the level-code entry overlay. The player scrolls through the letters a to z and commits one
 * at a time, and after five letters the code goes to game.CheckCode. HandleInput changes the code
 * state, Update drives the fades and timers from elapsed milliseconds, and Draw shows the
 * background, the typed code with the candidate letter, and a result message. FadeIn activates the
 * screen and fades it in. FadeOut fades it away and clears IsActive at the end. Input is ignored
 * while either fade runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class CodeScreen
    {
        private ContentManager Content;
        GemChaseGame game;
        private Texture2D pic;
        private Titlescreen Owner;
        private SpriteFont font;
        /// <summary>
        /// FadeDir is 0 when idle, 1 while fading in and 2 while fading out. FadeAlpha moves
        /// between 0 and 255 at 0.3 per ms, so a full fade takes about 850 ms.
        /// </summary>
        private byte FadeDir = 0;
        private float FadeAlpha = 0;
        private SoundEffect MenuMove;
        private SoundEffect MenuChoose;
        /// <summary>
        /// Set to 300 and lowered by 0.1 per ms, so a result message lasts about 3 seconds.
        /// </summary>
        private float MessageTimer;
        public bool IsActive;
        List<MenuEntry> MenuEntrys = new List<MenuEntry>();
        Color MessageColor = Color.Red;
        /// <summary>
        /// Sets the repeat delay for letter scrolling. It is set to 5 and drops by 0.1 per ms,
        /// which allows one step about every 50 ms while Up or Down is held.
        /// </summary>
        private float NextLetterTimer;
        int LetterIndex = 0;

        string Code = "";
        /// <summary>
        /// NewLetter is the candidate letter, shown after the committed Code and appended when A is
        /// pressed. LetterIndex is its position in AllowedChars.
        /// </summary>
        string NewLetter = "a";
        string[] AllowedChars = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };

        byte CodeAccepted = 0; //0 = não inserido 1 = errado 2 = Certo

        public CodeScreen(ContentManager content, GemChaseGame game, Titlescreen owner, SpriteFont font)
        {
            this.game = game;
            this.font = font;
            this.Content = content;
            this.Owner = owner;
            this.pic = this.Content.Load<Texture2D>("Textures/Title/CodeScreen");
            this.MenuChoose = this.Content.Load<SoundEffect>("Sound/enter");
            this.MenuMove = this.Content.Load<SoundEffect>("Sound/menuchose");
        }

        /// <summary>
        /// Wraps from "a" back to "z"; NextLetter wraps the other way.
        /// </summary>
        private void PrevLetter()
        {
            LetterIndex--;
            if (LetterIndex < 0) LetterIndex = AllowedChars.Length - 1;
            NewLetter = AllowedChars[LetterIndex];
            MenuMove.Play(game.SoundVolume, 0, 0);
        }

        private void NextLetter()
        {
            LetterIndex++;
            if (LetterIndex > AllowedChars.Length - 1) LetterIndex = 0;
            NewLetter = AllowedChars[LetterIndex];
            MenuMove.Play(game.SoundVolume, 0, 0);
        }

        public void FadeOut()
        {
            this.FadeDir = 2;
        }

        public void FadeIn()
        {
            // A code accepted on the last visit is cleared for a new one.
            if (CodeAccepted == 2) { Code = ""; LetterIndex = 0; NewLetter = "a"; }
            this.FadeDir = 1;
            IsActive = true;
        }

        public void HandleInput(MenuInput input)
        {
            if (this.FadeDir != 0) return;
            switch (input)
            {
                case MenuInput.miUp:
                case MenuInput.miDown:
                    {
                        if (NextLetterTimer <= 0)
                        {
                            // Up steps forward through the alphabet and Down steps back, and both
                            // share one repeat delay.
                            if (input == MenuInput.miUp) { NextLetter(); NextLetterTimer = 5; } else { PrevLetter(); NextLetterTimer = 5; }        
                        }

                        break;
                    }
                case MenuInput.miA:
                    {
                        Code += NewLetter;
                        // The fifth letter triggers the check. On a wrong code the entry starts
                        // over at "a" and the red message shows. On a right code the candidate is
                        // emptied so only the code shows while the screen fades out.
                        if (Code.Length == 5)
                        {
                            if (!game.CheckCode(Code))
                            {
                                Code = "";
                                LetterIndex = 0;
                                NewLetter = "a";
                                CodeAccepted = 1;
                                MessageTimer = 300;
                            }
                            else
                            {
                                NewLetter = "";
                                CodeAccepted = 2;
                                MessageTimer = 300;
                                this.FadeOut();
                            }
                        }
                        else
                        {
                            // With fewer than five letters, the candidate resets to "a" for the
                            // next position.
                            NewLetter = AllowedChars[0];
                            LetterIndex = 0;
                            MenuChoose.Play(game.SoundVolume, 0, 0);
                        }
                        break;
                    }
                case MenuInput.miB:
                    {
                        // B removes the last committed letter and leaves the candidate letter as
                        // it is.
                        if (Code.Length > 0) Code = Code.Remove(Code.Length - 1, 1);
                        break;
                    }
                case MenuInput.miBack:
                    {
                        this.FadeOut();
                        break;
                    }
            };
        }

        public void Update(GameTime gameTime)
        {
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            for (int i = 0; i < MenuEntrys.Count; i++)
            {
                this.MenuEntrys[i].Update(gameTime, this.FadeAlpha);
            }

            if (MessageTimer > 0)
            {
                MessageTimer -= 0.1f * ms;
                // The message fades with the timer. At MessageTimer 150 the alpha is 255*0.5 =
                // 127.
                if (CodeAccepted == 2) MessageColor = new Color(0, 255, 0, (int)(255f * (MessageTimer / 300f))); 
                if (CodeAccepted == 1) MessageColor = new Color(255, 0, 0, (int)(255f * (MessageTimer / 300f)));
            }

            if (NextLetterTimer > 0) NextLetterTimer -= 0.1f * ms;

            switch (this.FadeDir)
            {
                case 0:
                    break;
                case 1:
                    {
                        // The result state is cleared on every fade-in frame, so a message from
                        // the last visit does not show again.
                        CodeAccepted = 0;
                        this.FadeAlpha += 0.3f * ms;
                        if (this.FadeAlpha >= 255)
                        {
                            this.FadeAlpha = 255;
                            this.FadeDir = 0;
                        }
                        break;
                    }
                case 2:
                    {
                        this.FadeAlpha -= 0.3f * ms;
                        if (this.FadeAlpha <= 0)
                        {
                            this.FadeAlpha = 0;
                            this.FadeDir = 0;
                            // Once IsActive is false, Draw stops rendering the screen.
                            IsActive = false;
                        }
                        break;
                    }
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (this.IsActive)
            {
                Color fadecolor = new Color(255, 255, 255, (int)this.FadeAlpha);
                spritebatch.Draw(pic, new Vector2(0, 0), fadecolor);

                spritebatch.DrawString(this.font, Code + NewLetter, new Vector2(370,222), fadecolor);

                // The message is centred horizontally on x = 640 by subtracting half of the
                // measured text width.
                if (CodeAccepted == 1 && MessageTimer > 0) spritebatch.DrawString(this.font, "WRONG LEVELCODE!", new Vector2(640 - (font.MeasureString("WRONG LEVELCODE!").X/2), 522), MessageColor);
                if (CodeAccepted == 2 && MessageTimer > 0) spritebatch.DrawString(this.font, "LEVELCODE ACCEPTED!", new Vector2(640 - (font.MeasureString("LEVELCODE ACCEPTED!").X / 2), 522), new Color(50,255,50,255));
            }
        }
    }
}
