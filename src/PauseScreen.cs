/*
 * Pause menu drawn over a running game. FadeIn pauses the game and fades the menu in while
 * lowering the music; FadeOut fades it away and unpauses. Input arrives through HandleInput as
 * menu commands: Up and Down move a wrapping selection, A acts on the selected entry, and B closes
 * help or resumes. The entries are Resume, Help, Buy full game in trial mode only, then Exit Game.
 * A help image fades over the menu on its own timer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
namespace GemChase
{
    class PauseScreen
    {
        /// <summary>
        /// 1 fading out, 2 fading in, 0 idle.
        /// </summary>
        byte FadeDir = 1;
        List<MenuEntry> MenuEntrys = new List<MenuEntry>();
        ContentManager Content;
        GemChaseGame game;
        SpriteFont font;
        Texture2D pic;
        int SelectedIndex = 0;
        float FadeAlpha;
        SoundEffect MenuMove;
        SoundEffect MenuChoose;

        public bool IsActive = false;
        bool HelpScreenActive = false;
        float HelpScreenAlpha = 0;
        Texture2D HelpScreenTex;

        public PauseScreen(ContentManager content, GemChaseGame game, SpriteFont font)
        {
            this.game = game;
            this.font = font;
            Content = content;
            pic = Content.Load<Texture2D>("Textures/Title/PauseScreen");
            HelpScreenTex = Content.Load<Texture2D>("Textures/helpscreen");

            MenuChoose = Content.Load<SoundEffect>("Sound/enter");
            MenuMove = Content.Load<SoundEffect>("Sound/menuchose");
            
            // Each label is centred on x 820 at scale 0.6: its left edge is 820 minus half the
            // measured width times 0.6, so a label 200 pixels wide starts at 760.
            MenuEntrys.Add(new MenuEntry(font, "Resume", new Vector2(820 - (font.MeasureString("Resume").X / 2.0f) * 0.6f, 220), 0.6f, Color.Black, Color.DarkGray));
            MenuEntrys[0].IsSelected = true;
            MenuEntrys.Add(new MenuEntry(font, "Help", new Vector2(820 - (font.MeasureString("Help").X / 2.0f) * 0.6f, 280), 0.6f, Color.Black, Color.DarkGray));
            // Rows are 60 pixels apart; without trial mode, Exit sits at 360 instead of 400.
            if (Guide.IsTrialMode)
            {
                MenuEntrys.Add(new MenuEntry(font, "Buy full game", new Vector2(820 - (font.MeasureString("Buy full game").X / 2.0f) * 0.6f, 340), 0.6f, Color.Black, Color.DarkGray));
                MenuEntrys.Add(new MenuEntry(font, "Exit Game", new Vector2(820 - (font.MeasureString("Exit Game").X / 2.0f) * 0.6f, 400), 0.6f, Color.Black, Color.DarkGray));
            }
            else
                MenuEntrys.Add(new MenuEntry(font, "Exit Game", new Vector2(820 - (font.MeasureString("Exit Game").X / 2.0f) * 0.6f, 360), 0.6f, Color.Black, Color.DarkGray));
        }

        public void PrevEntry()
        {
            SelectedIndex--;
            // Wraps from the first entry to the last.
            if (SelectedIndex < 0)
                SelectedIndex = MenuEntrys.Count - 1;
            // Every entry is cleared before one is set, so exactly one entry is selected, which
            // the if chains in HandleInput rely on.
            for (int i = 0; i < MenuEntrys.Count; i++)
            {
                MenuEntrys[i].IsSelected = false;
            }

            MenuMove.Play(1 * game.SoundVolume, 0.0f, 0.0f);
            MenuEntrys[SelectedIndex].IsSelected = true;

        }

        public void NextEntry()
        {
            SelectedIndex++;
            if (SelectedIndex == MenuEntrys.Count)
                SelectedIndex = 0;

            for ( int i = 0; i < MenuEntrys.Count; i++ )
            {
                MenuEntrys[i].IsSelected = false;
            }

            MenuMove.Play(1 * game.SoundVolume, 0.0f, 0.0f);
            MenuEntrys[SelectedIndex].IsSelected = true;
        }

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

        public void HandleInput(MenuInput input)
        {
            switch (input)
            {
                case MenuInput.miUp:
                    PrevEntry();
                    break;
                case MenuInput.miDown:
                    NextEntry();
                    break;
                case MenuInput.miA:

                    // A is ignored while the help image is shown; only B closes it.
                    if (!HelpScreenActive)
                    {
                        MenuChoose.Play(1 * game.SoundVolume, 0.0f, 0.0f);
                        // The index checks mirror the constructor's layout: without trial mode
                        // entry 2 is Exit, and with it entry 2 is Buy and entry 3 is Exit.
                        if (!Guide.IsTrialMode)
                        {
                            if (MenuEntrys[0].IsSelected)
                                FadeOut();
                            if ( MenuEntrys[1].IsSelected )
                                HelpScreenActive = true;
                            if (MenuEntrys[2].IsSelected)
                            {
                                // Exit stops the game and then fades the menu out the same way
                                // Resume does.
                                game.StopGame();
                                FadeOut();
                            }
                        }

                        else
                        {
                            if (MenuEntrys[0].IsSelected)
                                FadeOut();
                            if (MenuEntrys[1].IsSelected)
                                HelpScreenActive = true;
                            // The marketplace opens only if this player index can buy; otherwise
                            // the press just plays the sound.
                            if (MenuEntrys[2].IsSelected && game.playerindex.CanBuyGame())
                                Guide.ShowMarketplace(game.playerindex);
                            if (MenuEntrys[3].IsSelected)
                            {
                                game.StopGame();
                                FadeOut();
                            }
                        }
                    }
                    break;

                case MenuInput.miB:
                    if(!HelpScreenActive)
                        FadeOut();
                    else
                    HelpScreenActive = false;
                    break;


            }
        }

        public void Update(GameTime gameTime)
        {
            int timeDelta = gameTime.ElapsedGameTime.Milliseconds;

            for(int i = 0; i < MenuEntrys.Count;i++)
            {
                // Each entry is given 255 minus the menu's alpha every frame.
                MenuEntrys[i].Update(gameTime,255-FadeAlpha);
            }

            if (HelpScreenActive)
                HelpScreenAlpha = Math.Min(HelpScreenAlpha + 0.3f * timeDelta, 255);
            else
                HelpScreenAlpha = Math.Max(HelpScreenAlpha - 0.3f * timeDelta, 0);

            switch ( FadeDir ) {
            case 1:
                FadeAlpha -= 0.3f * timeDelta;
                if ( FadeAlpha <= 0 )
                {
                    FadeAlpha = 0;
                    FadeDir = 0;
                    IsActive = false;
                    // Reaching zero alpha unpauses the game, and ResetElapsedTime keeps the time
                    // spent paused from arriving as one large frame delta.
                    game.GameIsPaused = false;
                    game.ResetElapsedTime();

                }
                // Volume is set after clamping: at alpha 0 the music is back at full MusicVolume,
                // at 127.5 it is at half, and at 255 it is silent.
                MediaPlayer.Volume = ( 1.0f - FadeAlpha / 255 ) * game.MusicVolume;
                break;

            case 2:
                FadeAlpha += 0.3f * timeDelta;
                if ( FadeAlpha >= 255 )
                {
                    FadeAlpha= 255;
                    FadeDir = 0;
                }
                MediaPlayer.Volume = ( 1.0f - FadeAlpha / 255 ) * game.MusicVolume;
                break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if ( IsActive == true )
            {

                // This method begins and ends its own batch, so it must not be called between
                // another Begin and End on the same batch.
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                    // The origin equals the position, so the image's top-left corner lands at the
                    // screen origin.
                    spritebatch.Draw( pic, new Vector2( 640, 360 ), null, new Color( (byte)255, (byte)255, (byte)255, (byte)FadeAlpha ), 0, new Vector2( 640, 360 ), 1, SpriteEffects.None, 0 );
                    
                    for (int i = 0; i < MenuEntrys.Count; i++)
                    {
                        // Entry text alpha is set to the menu's fade alpha right before each entry
                        // is drawn.
                        MenuEntrys[i].color.A = (byte)FadeAlpha;
                        MenuEntrys[i].Draw(spritebatch);
                    }
                   
                    // Drawn last, so the help image covers the menu.
                    if ( HelpScreenAlpha > 0 )
					spritebatch.Draw(HelpScreenTex, Vector2.Zero, new Color(255,255,255,(int)HelpScreenAlpha));

                spritebatch.End();
            }
        }

    }
}
