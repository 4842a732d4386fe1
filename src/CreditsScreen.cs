/*
 * Fades a full-screen credits image in and out over the title screen, crossfading music as it
 * goes. FadeIn raises the image while the current track fades down; once the image is opaque, the
 * credits song starts looping. FadeOut reverses this and hands music back to the owning title
 * screen once the image is transparent. Update must run every frame for either fade to progress.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    class CreditsScreen
    {
        ContentManager Content;
        GemChaseGame game;
        Texture2D pic;
        Titlescreen Owner;
        /// <summary>
        /// 0 idle, 1 fading in, 2 fading out.
        /// </summary>
        byte FadeDir = 0;
        float FadeAlpha;
        Song CreditsSong;
        
        public bool IsActive = false;
       
        public CreditsScreen(ContentManager content, GemChaseGame game, Titlescreen owner)
        {
            this.game = game;
            Content = content;
            Owner = owner;

            pic = Content.Load<Texture2D>("Textures/Title/Creditsscreen");
            CreditsSong = Content.Load<Song>("Sound/Creditssong");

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
	
        public void Update(GameTime gameTime)
        {

            int timeDelta = gameTime.ElapsedGameTime.Milliseconds;

            switch ( FadeDir ) {
            case 1:
                // Alpha rises by 0.3 per millisecond, so a full fade from 0 to 255 takes 850 ms.
                FadeAlpha += 0.3f * timeDelta;
                MediaPlayer.Volume = ( 1.0f - FadeAlpha / 255 ) * game.MusicVolume;
                if ( FadeAlpha >= 255 )
                {
                    FadeAlpha = 255;
                    FadeDir = 0;
                    MediaPlayer.Stop();
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Volume = 1.0f*game.MusicVolume;
                    MediaPlayer.Play(CreditsSong);

                }
                break;
            case 2:
                FadeAlpha -= 0.3f * timeDelta;
                MediaPlayer.Volume = FadeAlpha / 255 * game.MusicVolume;
                if ( FadeAlpha <= 0 )
                {
                    FadeAlpha = 0;
                    FadeDir = 0;
                    IsActive = false;
                    Owner.StartMusic();

                }
                break;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if ( IsActive == true )
            {
                // There is no Begin or End here, so the caller must already have begun the batch;
                // FadeAlpha is truncated to a byte for the tint.
                spritebatch.Draw( pic, new Vector2( 0, 0 ), new Color( (byte)255, (byte)255, (byte)255, (byte)FadeAlpha ) );
            }
        }
    }
}
