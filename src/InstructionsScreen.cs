/*
 * Shows one of several instruction pages as a panel with lines of text, fading it in and out while
 * a matching voice recording plays. The constructor picks the text, the recording and the talk
 * length by page number. FadeIn pauses the game and starts the fade. Update is called each frame:
 * it raises or lowers FadeAlpha, starts the recording and the head-talk animation once the panel
 * is fully visible, and unpauses the game once it has faded out. Draw renders the panel only while
 * IsActive is set, using the alpha that Update last wrote into the two colours.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace GemChase
{
    class InstructionsScreen
    {
        ContentManager Content;
        GemChaseGame game;
        /// <summary>
        /// Tint for the panel texture, which starts invisible. Only its alpha changes, copied from
        /// FadeAlpha each Update.
        /// </summary>
        Color color = new Color(255, 255, 255, 0);
        Color textcolor = Color.Transparent;
        SpriteFont font;
        Texture2D pic;
        /// <summary>
        /// Current opacity on a 0–255 scale, clamped at both ends by Update before it is cast to
        /// the colours' byte alpha.
        /// </summary>
        float FadeAlpha;
        /// <summary>
        /// Update sets this to 0 when a fade finishes, which then leaves alpha unchanged. Because
        /// it starts at 1 with alpha 0, an Update before FadeIn ends the fade-out at once, clearing
        /// IsActive and unpausing the game.
        /// </summary>
        byte FadeDir=1; // 1 = out, 2 = in
        List<string> instructiontext = new List<string>();
        SoundEffect instructionread;
        SoundEffectInstance instructionreadinstance;
        /// <summary>
        /// Passed as the third argument to GameGUI.StartHeadTalkAnimation when the fade-in
        /// completes; each page sets its own value.
        /// </summary>
        int talklength;
        public bool IsActive=false;

        /// <summary>
        /// Pages 1 to 4 each get their own text and recording, while 5, 6 and 7 share one text and
        /// the instructions7 recording. Any other page leaves the text list empty and the sound
        /// instance null. Update and Draw then return straight away, so Update never clears the
        /// GameIsPaused flag that FadeIn sets.
        /// </summary>
        public InstructionsScreen(ContentManager content, GemChaseGame game, SpriteFont font,int page)
        {
            this.game = game;
            this.font = font;
            Content = content;
            pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
           
            switch (page)
            {
                case 1:
                    instructiontext.Add("Hello, I am Captain Kurky!");
                    instructiontext.Add("");
                    instructiontext.Add("I will accompany you in these hard times. ");
                    instructiontext.Add("As you might know... or not... well... it doesn't");
                    instructiontext.Add("matter if you already know...");
                    instructiontext.Add("What was it I want to tell you? Uh... Ah, yeah.");
                    instructiontext.Add("We need the power of these gems. Please go and");
                    instructiontext.Add("zap some purple gems for me.");
                    instructiontext.Add("10 should be enough.");
                    instructiontext.Add("");
                    instructiontext.Add("You can check the amount of needed gems to the");
                    instructiontext.Add("lower right of the screen... Oh, before I forget...");
                    instructiontext.Add("You steer my ship with the left thumbstick.");
                    instructiontext.Add("");
                    instructiontext.Add("And... pressing the right shoulder button starts");
                    instructiontext.Add("the energy-beam to zap the gems.");
                    instructiontext.Add("Unfortunately it has a limited range, so be sure you");
                    instructiontext.Add("are near a gem when you start to zap.");

                    instructionread = Content.Load<SoundEffect>("Sound/instructions1");
                    instructionreadinstance = instructionread.CreateInstance();
                    // This starting volume is overwritten on every frame of a fade, where it is
                    // scaled by FadeAlpha / 255.
                    instructionreadinstance.Volume = game.SoundVolume * 1f;
                    talklength = 41000;

                    pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
                    break;
                case 2:
                    instructiontext.Add("Hi! It's me again, Captain Kurky :)");
                    instructiontext.Add("This time I want to tell you something about");
                    instructiontext.Add("portals.");
                    instructiontext.Add("Portals are a convenient way to cover distances in");
                    instructiontext.Add("no time. Cool, huh?");
                    instructiontext.Add("Portals can also bring you to places you cannot");
                    instructiontext.Add("reach in a conventional way.");
                    instructiontext.Add("And you might want to know that everything that");
                    instructiontext.Add("enters a portal will be teleported, even lasershots,");
                    instructiontext.Add("mines, etc.");
                    instructiontext.Add("Try these portals here...");
                    instructiontext.Add("");
                    instructiontext.Add("Oh, to use them, just fly through them... its so easy...");
                    instructiontext.Add("But be careful, you never know what is waiting on");
                    instructiontext.Add("the other side.");
                    
                    instructionread = Content.Load<SoundEffect>("Sound/instructions2");
                    instructionreadinstance = instructionread.CreateInstance();
                    instructionreadinstance.Volume = game.SoundVolume * 1f;
                    talklength = 37000;
                    pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
                    break;
                case 3:
                    instructiontext.Add("Ok, now its getting even worse.");
                    instructiontext.Add("To protect the gemportals we developed a");
                    instructiontext.Add("technique to seal areas with gates.");
                    instructiontext.Add("The gates feature a force field that cannot be");
                    instructiontext.Add("bypassed.");
                    instructiontext.Add("To deactivate the force field for a short time, you");
                    instructiontext.Add("need to hit the appropriate trigger. The triggers");
                    instructiontext.Add("are adjusted to work with our own ships only so that");
                    instructiontext.Add("enemys can't bypass our gates.");
                    instructiontext.Add("When you opened a gate, be sure to pass it while");
                    instructiontext.Add("the gate countdown is active. Once the countdown");
                    instructiontext.Add("ends, the gate will reactivate, no matter if you");
                    instructiontext.Add("are in between or not.");
                    instructiontext.Add("And trust me: You don't want to be in between!");
                    instructiontext.Add("");
                    instructiontext.Add("Activating the triggers can be a bit tricky because of");
                    instructiontext.Add("the gravity our station has.");
                    instructiontext.Add("Practice it here and now.");
                    instructionread = Content.Load<SoundEffect>("Sound/instructions3");
                    instructionreadinstance = instructionread.CreateInstance();
                    instructionreadinstance.Volume = game.SoundVolume * 1f;
                    talklength = 49000;
                    pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
                    break;
                case 4:
                    instructiontext.Add("I really don't like to disturb you again, but please");
                    instructiontext.Add("take a look at those red, moving station parts.");
                    instructiontext.Add("");
                    instructiontext.Add("You should never ever hit them with my ship or it");
                    instructiontext.Add("will end in a disaster...");
                    instructiontext.Add("");
                    instructiontext.Add("All right? This is a good time to promise me that");
                    instructiontext.Add("you do the best you can!!!");
                    instructiontext.Add("");
                    instructiontext.Add("What are you wating for???");
                    instructionread = Content.Load<SoundEffect>("Sound/instructions4");
                    instructionreadinstance = instructionread.CreateInstance();
                    instructionreadinstance.Volume = game.SoundVolume * 1f;
                    talklength = 18000;
                    pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
                    break;
                case 6:
                case 5:
                case 7:
                    instructiontext.Add("Is this a good time to talk?");
                    instructiontext.Add("");
                    instructiontext.Add("Oh, I see you are in the middle of something.");
                    instructiontext.Add("Just wanted to advise you of not fingering those");
                    instructiontext.Add("cute little mines...");
                    instructiontext.Add("");
                    instructiontext.Add("Maybe you should try to blast them away, but if I was ");
                    instructiontext.Add("you I would be careful with the shock wave of bigger");
                    instructiontext.Add("explosions.");
                    instructiontext.Add("");
                    instructiontext.Add("Did I already tell you that you can shoot with the right");
                    instructiontext.Add("thumbstick?");
                    instructionread = Content.Load<SoundEffect>("Sound/instructions7");
                    instructionreadinstance = instructionread.CreateInstance();
                    instructionreadinstance.Volume = game.SoundVolume * 1f;
                    talklength = 23000;
                    pic = Content.Load<Texture2D>("Textures/InstructionsPanel");
                    break;
            }
        }

        /// <summary>
        /// Only flips the direction; Update lowers the alpha and does the closing work once it
        /// reaches 0.
        /// </summary>
        public void FadeOut()
        {
            FadeDir = 1;
        }

        /// <summary>
        /// The game is paused at once, but the recording does not start until Update has raised the
        /// alpha to 255.
        /// </summary>
        public void FadeIn()
        {
            FadeDir = 2;
            IsActive = true;
            game.GameIsPaused = true;
        }

        /// <summary>
        /// Only the A input is handled, starting the fade-out; every other input is ignored.
        /// </summary>
        public void HandleInput(MenuInput input)
        { 
            switch(input)
            {
                case MenuInput.miA:
                    FadeOut();
                    break;
            }
        }

        /// <summary>
        /// Alpha moves 0.6 per elapsed millisecond, so a full fade between 0 and 255 takes about
        /// 255 / 0.6 ≈ 425 ms, or 27 frames of 16 ms.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (instructiontext.Count == 0)
                return;

            // Once the recording is stopped, the music goes back to full MusicVolume, undoing the
            // 30 % level set when playback began.
            if (instructionreadinstance.State == SoundState.Stopped)
                MediaPlayer.Volume = game.MusicVolume;
            // Milliseconds is only the millisecond part of the TimeSpan, 0 to 999, so whole
            // seconds in a long frame do not count toward the fade.
            int elapsedtime = gameTime.ElapsedGameTime.Milliseconds;
            // if game is paused pause the sound too
            if (!game.IsActive)
            {
                // A paused recording resumes when game.IsActive turns true again; a stopped or
                // not-yet-played sound is left as it is.
                if (instructionreadinstance.State == SoundState.Playing)
                    instructionreadinstance.Pause();
            }
            else
            {
                if (instructionreadinstance.State == SoundState.Paused)
                    instructionreadinstance.Resume();
            }
            switch (FadeDir)
            {
                    // if fading out, decrease alpha till 0 and then really close the menu
                case 1:
                    // For example, at alpha 255 and 16 ms frames, each step removes 9.6, so the
                    // panel is gone after 27 frames.
                    FadeAlpha -= 0.6f * elapsedtime;
                    if (FadeAlpha <= 0)
                    {
                        // The early return skips writing the colours, so they keep the last
                        // nonzero alpha; Draw no longer renders them because IsActive is false.
                        FadeAlpha = 0;
                        FadeDir = 0;
                        IsActive = false;
						if (instructionreadinstance != null)
						{
							instructionreadinstance.Stop();
							// The recording is stopped and disposed, and the head-talk animation
							// is ended with it, since a fade-out can start while the voice is
							// still playing.
							instructionreadinstance.Dispose();
							game.GameGUI.StopHeadTalkAnimation();
						}
                        game.GameIsPaused = false;
                        game.ResetElapsedTime();
                        return;
                    }
					else
					{
						// The voice fades with the panel: at alpha 127.5 it plays at half of
						// SoundVolume.
						if (instructionreadinstance != null)
							instructionreadinstance.Volume = game.SoundVolume*(FadeAlpha / 255);
					}
                    break;

                    // if fading in, increase alpha till 255 and then stop updating the fade variables
                case 2:
                    FadeAlpha += .6f * elapsedtime;
                    if (FadeAlpha >= 255)
                    {
                        FadeAlpha = 255;
                        FadeDir = 0;
						// Playback starts only here, at full opacity. The music drops to 30 % of
						// MusicVolume under the voice until the check at the top of Update finds
						// the sound stopped.
						if (instructionreadinstance != null)
						{
							instructionreadinstance.Play();
							MediaPlayer.Volume = (0.3F*game.MusicVolume);
						}

                        game.GameGUI.StartHeadTalkAnimation(1, 500, talklength);
                    }
					// This runs on every fade-in frame, including the last one where alpha is 255,
					// so the recording plays at full SoundVolume.
					if (instructionreadinstance != null)
						instructionreadinstance.Volume = game.SoundVolume * (FadeAlpha / 255);
                    break;
            }
            // Alpha is within 0–255 here because both fade branches clamp it, so the byte cast
            // does not wrap.
            color.A = (byte)(FadeAlpha);
            textcolor.A = (byte)(FadeAlpha);
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (instructiontext.Count == 0)
                return;
            if (IsActive)
            {
                // NonPremultiplied blending lets the colour's alpha fade the texture and the text
                // directly. The batch is begun and ended here, so Draw must be called outside any
                // other open SpriteBatch Begin.
                spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				spritebatch.Draw(pic, new Vector2(384, 120), null, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                // Text lines are spaced 20 pixels apart starting at y = 145, so the 18th line of
                // page 1 lands at 145 + 17 × 20 = 485.
                for (int i = 0; i < instructiontext.Count; i++)
                    spritebatch.DrawString(font, instructiontext[i], new Vector2(399, 145+(i*20)), textcolor);
                spritebatch.End();
            }
        }
    }
}
