/*
 * An options screen with two entries that change the music and sound volume in steps of 10. Up and
 * down move the selection with wrap-around, A raises the selected volume, and B starts the
 * fade-out. The constructor reads the game's volumes once as whole percentages. Each change is
 * written back to the game, and for music also to MediaPlayer.Volume. Fading works as in
 * EnterNameScreen, but when the fade-out ends this screen only marks itself inactive.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class OptionsScreen
    {
        ContentManager Content;
        GemChaseGame game;
        Texture2D pic;
        Titlescreen Owner;
        SpriteFont font;

        //animation and menu
        byte FadeDir;
        float FadeAlpha;
        SoundEffect MenuMove, MenuChoose;
        public bool IsActive;

        //menu entries
        List<MenuEntry> MenuEntrys = new List<MenuEntry>();
        /// <summary>
        /// Percentages from 0 to 100 in steps of 10, drawn beside the entries.
        /// </summary>
        int MusicVol, SoundVol;

        //selection
        int SelectedIndex;

        public OptionsScreen(ContentManager content, GemChaseGame game, Titlescreen owner, SpriteFont font)
        {
            this.game = game;
            this.font = font;

            Content = content;
            Owner = owner;

            pic = Content.Load<Texture2D>("Textures/Title/OptionsScreen");

            MenuEntrys.Add(new MenuEntry(font, "Music volume", new Vector2(420, 250), 0.6f, Color.Black, Color.DarkGray));
            // Entry 0 starts selected, matching SelectedIndex's initial 0.
            MenuEntrys[0].IsSelected = true;

            MenuEntrys.Add(new MenuEntry(font, "Sound volume", new Vector2(420, 335), 0.6f, Color.Black, Color.DarkGray));

            MenuChoose = Content.Load<SoundEffect>(@"Sound/enter");
            MenuMove = Content.Load<SoundEffect>(@"Sound/menuchose");

            // Truncated to a multiple of 10. For example, a volume of 0.75 becomes 7 and then 70.
            // The game's value is replaced only on the next change.
            MusicVol = (int)(game.MusicVolume * 10) * 10;
            SoundVol = (int)(game.SoundVolume * 10) * 10;
        }

        public void PrevEntry()
        {
            SelectedIndex--;
            // Moving up from the first entry wraps to the last.
            if (SelectedIndex < 0)
                SelectedIndex = MenuEntrys.Count - 1;

            // All entries are cleared first, so exactly one stays selected.
            for (int i = 0; i < MenuEntrys.Count; i++)
            {
                MenuEntrys[i].IsSelected = false;
            }

            MenuMove.Play(game.SoundVolume, 0, 0);

            MenuEntrys[SelectedIndex].IsSelected = true;
        }

        public void NextEntry()
        {
            SelectedIndex++;
            if (SelectedIndex == MenuEntrys.Count)
                SelectedIndex = 0;

            for (int i = 0; i < MenuEntrys.Count; i++)
            {
                MenuEntrys[i].IsSelected = false;
            }

            MenuMove.Play(game.SoundVolume, 0, 0);

            MenuEntrys[SelectedIndex].IsSelected = true;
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
            if (FadeDir != 0)
                return;

            switch (input)
            {
                case MenuInput.miUp:
                    PrevEntry();
                    break;

                case MenuInput.miDown:
                    NextEntry();
                    break;

                case MenuInput.miA:

                    // The volume to change is picked by the entries' IsSelected flags, which
                    // PrevEntry and NextEntry keep in step with SelectedIndex.
                    if (MenuEntrys[0].IsSelected)
                    {
                        MusicVol += 10;
                        // 100 plus 10 gives 110, which wraps to 0, so A cycles 0, 10, ..., 100, 0.
                        if (MusicVol > 100) MusicVol = 0;

                        game.MusicVolume = (((float)MusicVol) / 100);
                        MediaPlayer.Volume = game.MusicVolume;
                    }

                    if (MenuEntrys[1].IsSelected)
                    {
                        SoundVol += 10;
                        if (SoundVol > 100) SoundVol = 0;

                        // The new sound volume applies to later Play calls, including the
                        // confirmation sound just below.
                        game.SoundVolume = (((float)SoundVol) / 100);
                    }

                    MenuChoose.Play(game.SoundVolume, 0, 0);

                    break;

                case MenuInput.miB:
                    // B is the only input that leaves this screen.
                    FadeOut();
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
                    }
                    break;

                case 2:
                    FadeAlpha -= 0.3f * msecs;
                    if (FadeAlpha <= 0)
                    {
                        FadeAlpha = 0;
                        FadeDir = 0;

                        // No other screen is faded in here; only this screen's visibility ends.
                        IsActive = false;
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (IsActive)
            {
                spritebatch.Draw(pic, new Vector2(0, 0), new Color(255, 255, 255, (int)FadeAlpha));

                //draw entries:
                for (int i = 0; i < MenuEntrys.Count; i++)
                {
                    MenuEntrys[i].Draw(spritebatch);
                }

                // Each value is drawn in its entry's color, so it shares that entry's highlight.
                spritebatch.DrawString(font, MusicVol.ToString(), new Vector2(770, 230), MenuEntrys[0].color);
                spritebatch.DrawString(font, SoundVol.ToString(), new Vector2(770, 315), MenuEntrys[1].color);
            }
        }
    }
}
