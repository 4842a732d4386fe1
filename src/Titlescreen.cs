/*
 * Runs the title screen: an animated backdrop, a blinking press-start prompt, then a seven-entry
 * menu whose order differs between trial and full version. Game code forwards input through
 * HandleInput and calls Update and Draw each frame, with all motion scaled by the frame's
 * milliseconds. Sub-screens are owned here and updated and drawn every frame, and while any of
 * them is active the main menu ignores navigation. A black overlay driven by FadeDir fades the
 * screen in at start and out before LoadGame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace GemChase
{
	internal class Titlescreen
	{
		/// <summary>
		/// States of FadeDir: FADE_OUT lifts the black overlay, FADE_IN fades the heading up, and
		/// FADE_TransitionOut darkens the overlay again and loads the game once it is opaque.
		/// </summary>
		private const byte FADE_IN = 0;
		private const byte FADE_OUT = 1;
		private const byte FADE_TransitionOut = 2;
		
		Vector2 shipPosition = new Vector2(2000, 260);
		Vector2 shipVelocity = new Vector2(-0.2f, 0);
		float shipScale = 0.5f;
		
		float HeadingScale = 1;
		/// <summary>
		/// Starting in FADE_OUT with FadeAlpha 255 makes the first frames fully black, and the
		/// overlay lifts over 255 / 0.3 = 850 ms of frame time.
		/// </summary>
		byte FadeDir = FADE_OUT;
		float FadeAlpha = 255;
		bool PressStartVisible = true;		// ein/aus-blinken
		int PressStartBlinkTimer = 1000;
		float PressStartAlpha = 0;
		Color pressStartColor = new Color(255, 255, 255, 0);
		Color HelpColor  = new Color(255, 255, 255, 0);
		
		float alienrotationfactor = 0.0001f;				// u planet rotation
		Vector2 alienPosition = new Vector2(-200, 0);		// position des aliens
		Vector2 alienVelocity = new Vector2(0.1f, 0.1f);	// u alien positions veränderung
		float alienScale = 1;
		List<TitleMenuEntry> MenuEntrys = new List<TitleMenuEntry>();
		
		ContentManager Content;
		GemChaseGame game;
		SpriteFont font;
		SpriteFont fontsmall;
		
		Microsoft.Xna.Framework.Graphics.Texture2D earth;
		float earthrotation = 0;
		
		// header texture
		Microsoft.Xna.Framework.Graphics.Texture2D heading;
		// menu help texture
		Microsoft.Xna.Framework.Graphics.Texture2D menuhelp;
		/// <summary>
		/// HeadingScaleOffset is a phase in radians that counts down from pi while a pulse runs;
		/// Draw adds its sine over 10 to the scale, so the heading swells up to 1.1 and back.
		/// </summary>
		float HeadingAlpha = 0;
		float HeadingScaleOffset = 0;
		float HeadingRotation = 0;
		/// <summary>
		/// was somebody in the pro version and back to the this version again?
		/// </summary>
		bool GameBought = false;

		/// <summary>
		/// Set when Unlock is chosen, or when Update finds a teaser after the full version became
		/// active; together with GameBought it triggers the one-off menu rebuild in Update.
		/// </summary>
		bool BuyGamePressed = false;

		Microsoft.Xna.Framework.Graphics.Texture2D ship;

		float alienrotation = 0;

		Microsoft.Xna.Framework.Graphics.Texture2D alien;

		Microsoft.Xna.Framework.Graphics.Texture2D starmap;

		float starmaprotation = 0;

		int SelectedIndex =	0;		///Der in diesem Menü momentan ausgewählte Eintrag.
		/// <summary>
		/// Counts Update calls, not milliseconds, since the last input that reset it; past 240 the
		/// menu help fades in.
		/// </summary>
		float ShowHelpTimer = 0;
		CreditsScreen creditsscreen;
		/// <summary>
		/// Created on first need and then reused; while it is non-null the main menu ignores
		/// navigation and selection, and only Update sets it back to null once the full version is
		/// detected.
		/// </summary>
		TeaserScreen teaserscreen = null;		/// Trial-Version screen
		HelpScreen helpscreen;
		public HighScoreScreen highscorescreen;
		OptionsScreen optionsscreen;
		CodeScreen codescreen;
		public EnterNameScreen enternamescreen;		/// Screen for username in highscore

		Song TitleSong;
		SoundEffect MenuMove;
		SoundEffect MenuChoose;

		public Titlescreen(ContentManager content, GemChaseGame game, SpriteFont font1, SpriteFont font2)
		{
			this.game = game;
			this.font = font1;
			this.fontsmall = font2;
			Content = content;
			// Unload releases every asset this shared ContentManager loaded before, so the title
			// assets below are loaded anew.
			Content.Unload();

			heading = Content.Load<Texture2D>("Textures/Title/TitleHeading");
			alien = Content.Load<Texture2D>("Textures/Title/alien");
			ship = Content.Load<Texture2D>("Textures/Title/ship");
			earth = Content.Load<Texture2D>("Textures/Title/earth");
			menuhelp = Content.Load<Texture2D>("Textures/Title/titlescreenhelp");
			starmap = Content.Load<Texture2D>("Models/Environment/coloredstarmap1");

			MenuChoose = Content.Load<SoundEffect>("Sound/enter");
			MenuMove = Content.Load<SoundEffect>("Sound/menuchose");

			// Create the entries
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuStartGame"), new Vector2(640, 880)));
			// The first entry is selected up front so it matches SelectedIndex 0.
			MenuEntrys[0].Select(1);
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuOptions"), new Vector2(640, 880)));
			// Both modes end up with seven entries: full is Start, Options, Enter Code, High
			// Scores, Help, Credits, Exit; trial is Start, Options, High Scores, Help, Unlock,
			// Credits, Exit. HandleInput's index checks depend on this order.
			if (!Guide.IsTrialMode) 	// expert mode code only in full version
				MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuEnterCode"), new Vector2(640, 880)));
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuHighscores"), new Vector2(640, 880)));
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuHelp"), new Vector2(640, 880)));

			if (Guide.IsTrialMode) 		// Unlock game only in trial version
				MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuUnlock"), new Vector2(640, 880)));
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuCredits"), new Vector2(640, 880)));
			MenuEntrys.Add(new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuExit"), new Vector2(640, 880)));

			
			if (!Guide.IsTrialMode)
			{
				GameBought = true;
			}

			helpscreen = new HelpScreen(Content);
			creditsscreen = new CreditsScreen(Content, game, this);
			highscorescreen = new HighScoreScreen(Content, game, this, fontsmall);
			optionsscreen = new OptionsScreen(Content, game, this, font);
			codescreen = new CodeScreen(Content, game, this, font);
			enternamescreen = new EnterNameScreen(Content, game, this, font);
		}

		/// <summary>
		/// Akutalisiert Auswahl bei Aktion eines nach oben zeigenden Joysticks/Taste
		/// </summary>
		public void PrevEntry()
		{
			// Direction -1 goes to DeSelect and Select; with seven entries, moving up from index 0
			// wraps to index 6.
			MenuEntrys[SelectedIndex].DeSelect(-1);
			// Indexposition im Menü um 1 nach oben verschieben.
			SelectedIndex--;
			// Falls sich der Index an der Oberkante des Menüs befindet,
			// gehe zur letzten Einschränkung im Menü.
			if (SelectedIndex < 0)
				SelectedIndex = MenuEntrys.Count - 1;
			MenuEntrys[SelectedIndex].Select(-1);
			MenuMove.Play(1 * game.SoundVolume, 0, 0);
			MenuEntrys[SelectedIndex].IsSelected = true;
		}

		/// <summary>
		/// Akutalisiert Auswahl bei Aktion eines nach unten zeigenden Joysticks/Taste
		/// </summary>
		public void NextEntry()
		{
			// Mirror of PrevEntry with direction +1, so index 6 wraps to 0; the IsSelected flag
			// set at the end is what HandleInput reads to act on a choice.
			MenuEntrys[SelectedIndex].DeSelect(+1);
			// Indexposition im Menü um 1 nach unten verschieben
			SelectedIndex++;
			// Falls sich der Index an der Unterkante des Menüs befindet,
			// gehe zur ersten Eintrag im Menü.
			if (SelectedIndex == MenuEntrys.Count)
				SelectedIndex =	0;
			MenuEntrys[SelectedIndex].Select(+1);
			MenuMove.Play(1 * game.SoundVolume, 0, 0);
			MenuEntrys[SelectedIndex].IsSelected = true;
		}
		
		/// <summary>
		/// Only switches the overlay state; Update then darkens the screen and calls game.LoadGame
		/// once FadeAlpha reaches 255.
		/// </summary>
		public void FadeOut()
		{
				FadeDir = FADE_TransitionOut;
		}

		/// <summary>
		/// Behandelt Eingaben
		/// </summary>
		public void HandleInput(MenuInput input)
		{
			{
			switch (input)
			{
				case MenuInput.miUp:
					ShowHelpTimer = 0;
					// Menu moves happen only when no sub-screen is active and no teaser exists;
					// the checks after it forward the same press to whichever sub-screen takes
					// direction input.
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
						PrevEntry();
					if (optionsscreen.IsActive)
						optionsscreen.HandleInput(input);		// options needs level menu & input also
					if (codescreen.IsActive)
						codescreen.HandleInput(input);
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					break;
				case MenuInput.miDown:
					ShowHelpTimer = 0;
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
						NextEntry();
					if (optionsscreen.IsActive)
						optionsscreen.HandleInput(input);		// options needs level menu & input also
					if (codescreen.IsActive)
						codescreen.HandleInput(input);
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					break;
				case MenuInput.miLeft:
					ShowHelpTimer = 0;
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
						PrevEntry();
					break;
				case MenuInput.miRight:
					ShowHelpTimer = 0;
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
						NextEntry();
					break;
				case MenuInput.miA:
					ShowHelpTimer = 0;
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
					{
						MenuChoose.Play(1 * game.SoundVolume, 0, 0);
						// The same index names a different entry in each mode, so the choice is
						// dispatched separately for the full and the trial order built in the
						// constructor.
						if (!Guide.IsTrialMode)
						{
							if (MenuEntrys[0].IsSelected)
								FadeOut();

							if (MenuEntrys[1].IsSelected)
								optionsscreen.FadeIn();

							if (MenuEntrys[2].IsSelected)
							{
									codescreen.FadeIn();		// needs initializing
							}

							if (MenuEntrys[3].IsSelected)
								highscorescreen.FadeIn();		// needs initializing

							if (MenuEntrys[4].IsSelected)
								helpscreen.FadeIn();

							if (MenuEntrys[5].IsSelected)
							{
								creditsscreen.FadeIn();
							}

							if (MenuEntrys[6].IsSelected)
								game.Exit();

						}
						else
						{
							if (MenuEntrys[0].IsSelected)
								FadeOut();

							if (MenuEntrys[1].IsSelected)
								optionsscreen.FadeIn();

							if (MenuEntrys[2].IsSelected)
								highscorescreen.FadeIn();

							if (MenuEntrys[3].IsSelected)
								helpscreen.FadeIn();

							if (MenuEntrys[4].IsSelected)
							{
								// The marketplace opens only if the player may buy, but
								// BuyGamePressed is set either way, so Update rebuilds the menu as
								// soon as the full version is detected.
								if (PlayerIndexExtensions.CanBuyGame(game.playerindex))
									Guide.ShowMarketplace(game.playerindex);
								BuyGamePressed = true;
							}

							if (MenuEntrys[5].IsSelected)
							{
								creditsscreen.FadeIn();
							}

							// In trial mode Exit does not quit; it shows the teaser screen
							// instead, as Back does below.
							if (MenuEntrys[6].IsSelected)
							{
								if (teaserscreen == null)
									teaserscreen = new TeaserScreen(Content, game);
								teaserscreen.FadeIn();
							}
						}
					}
					if (optionsscreen.IsActive)
						optionsscreen.HandleInput(input);		// options needs level menu & input also
					if (codescreen.IsActive)
						codescreen.HandleInput(input);
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					break;
				case MenuInput.miY:
					ShowHelpTimer = 0;
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
						if (PlayerIndexExtensions.CanBuyGame(game.playerindex))
							Guide.ShowMarketplace(game.playerindex);
					if (teaserscreen != null && teaserscreen.IsActive)
						teaserscreen.HandleInput(input);
					break;
				// B closes high scores, credits and help through their own FadeOut, while options,
				// code entry, name entry and the teaser handle B themselves.
				case MenuInput.miB:
					if (highscorescreen.IsActive)
						highscorescreen.FadeOut();
					if (creditsscreen.IsActive)
						creditsscreen.FadeOut();
					if (optionsscreen.IsActive)
						optionsscreen.HandleInput(input);		// options needs level menu & input also
					if (codescreen.IsActive)
						codescreen.HandleInput(input);
					if (helpscreen.IsActive)
						helpscreen.FadeOut();
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					if (teaserscreen != null && teaserscreen.IsActive)
						teaserscreen.HandleInput(input);
					break;
				case MenuInput.miBack:
					// Back on the main menu quits the full version and shows the teaser in trial
					// mode.
					if (teaserscreen == null && !helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
					{
							if (!Guide.IsTrialMode)
							{
								game.Exit();
							}

							if (Guide.IsTrialMode)
							{
								if (teaserscreen == null)
									teaserscreen = new TeaserScreen(Content, game);
								teaserscreen.FadeIn();
							}
					}
					
					if (codescreen.IsActive)
						codescreen.HandleInput(input);
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					break;
				// Start goes to name entry when that is open; otherwise, before the menu is shown,
				// it hides the help overlay and plays the choose sound.
				case MenuInput.miStart:
					ShowHelpTimer = 0;
					if (enternamescreen.IsActive)
						enternamescreen.HandleInput(input);		/// EnterNameScreen is repsonsible for username definition
					else if (!game.StartPressed)
					{
						HelpColor.A = 0;
						MenuChoose.Play(1 * game.SoundVolume, 0, 0);
					}
					break;
			}
			}
		}


		/// <summary>
		/// Playback restarts looping at the configured music volume; Update's fade code then
		/// overrides Volume while the overlay moves.
		/// </summary>
		public void StartMusic()
		{
			MediaPlayer.Stop ();
			MediaPlayer.IsRepeating = true;
			MediaPlayer.Volume = 1 * game.MusicVolume;
			MediaPlayer.IsMuted = false;
			TitleSong = Content.Load<Song> ("Sound/dsnv64vbr");
			MediaPlayer.Play (TitleSong);
		}
		/// <summary>
		/// Aktualisiert Objekte im Titelbildschirm
		/// </summary>
		public void Update(GameTime gameTime)
		{
		// Milliseconds component of the frame time; every rate below is per millisecond, so a 16
		// ms frame moves the ship 0.2 × 16 = 3.2 px at its start speed.
		int msec = gameTime.ElapsedGameTime.Milliseconds;
			// A teaser left over after the full version became active means the game was bought
			// from it; clearing it unblocks the menu, and the flags trigger the rebuild below.
			if (!Guide.IsTrialMode && teaserscreen != null) // disable trial version, but test in selection!
			{
				teaserscreen = null;
				GameBought = true;
				BuyGamePressed = true;
			}

			// nur update wenn nicht in einem menü ist
			if (!helpscreen.IsActive && !creditsscreen.IsActive && !optionsscreen.IsActive && !codescreen.IsActive && !enternamescreen.IsActive && !highscorescreen.IsActive)
			{
				// Help alpha moves 6 per frame, so fading from 0 to 255 takes 43 frames; any input
				// that resets the timer fades it out again.
				ShowHelpTimer++;
				if (ShowHelpTimer > 240)
					HelpColor.A = (byte)System.Math.Min(HelpColor.A + 6, 255);
				else HelpColor.A = (byte)System.Math.Max(HelpColor.A - 6, 0);
			}

			if (BuyGamePressed && !Guide.IsTrialMode)
				GameBought = true;
			// Turns the trial order into the full order: removing index 4 drops Unlock, and
			// inserting Enter Code at 2 shifts High Scores and Help to 3 and 4. Clearing
			// BuyGamePressed makes this run once.
			if (BuyGamePressed && GameBought)
			{
				// Menu options for full version, removes Unlock full version and adds expert mode options
				MenuEntrys.RemoveAt (4);
				MenuEntrys.Insert (2, new TitleMenuEntry(Content.Load<Texture2D>("Textures/Title/MenuEnterCode"), new Vector2(640, 880)));
				
				for (int i = 0; i < MenuEntrys.Count; i++) {MenuEntrys[i].Reset ();}
				MenuEntrys[0].Select(1);
				SelectedIndex =	0;
				BuyGamePressed = false;
			}

			// With no pulse running there is a 1 in 400 chance per frame to start one; at 0.01 rad
			// per ms the pulse from pi down to 0 lasts about 314 ms.
			if (HeadingScaleOffset == 0)
			{
				if (game.random.Next(400) == 1)
					HeadingScaleOffset = (float)System.Math.PI;
			}
			else
			{
				HeadingScaleOffset -= 0.01f * msec;
				if (HeadingScaleOffset < 0)
					HeadingScaleOffset = 0;
			}

			// rotating header text
			HeadingRotation += 0.001f * msec;

			#region PressStart
			// Before Start is pressed only the prompt blinks; afterwards the else below updates
			// the menu entries with 255 - FadeAlpha, which grows as the overlay lifts. The FadeDir
			// switch runs in both cases.
			if (!game.StartPressed)
			{
				PressStartBlinkTimer -= msec;
				if (PressStartBlinkTimer <= 0)
				{
					PressStartBlinkTimer = 1000;
					PressStartVisible = !PressStartVisible;
				}
			}
			#endregion
			else
				for(int i=0; i<MenuEntrys.Count; i++)
					MenuEntrys[i].Update(gameTime, 255 - FadeAlpha);

				switch (FadeDir)
				{
				// Heading alpha rises 0.4 per ms, reaching 255 after about 638 ms.
				case FADE_IN:
					HeadingAlpha += 0.4f*msec;
					if (HeadingAlpha > 255) HeadingAlpha = 255;
					break;
				// Music volume follows the overlay: at FadeAlpha 127.5 it plays at half of
				// game.MusicVolume.
				case FADE_OUT:
					FadeAlpha -= 0.3f * msec;
					if (FadeAlpha <= 0)
					{
						FadeAlpha = 0;
						FadeDir = FADE_IN;
					}
					MediaPlayer.Volume = (1 - FadeAlpha / 255) * game.MusicVolume;
					break;
				// Darkens over 850 ms while the music fades out; at full black the state drops
				// back to FADE_IN, so LoadGame is called only once.
				case FADE_TransitionOut:
					FadeAlpha += 0.3f * msec;
					if (FadeAlpha >= 255)
					{
						FadeAlpha = 255;
						FadeDir = FADE_IN;
						if (Guide.IsTrialMode) // Force expert mode each time you start the trial version
							game.ActLevel = 3;
						game.LoadGame();
					}
					MediaPlayer.Volume = (1 - FadeAlpha/255) * game.MusicVolume;
					break;
				default:	break;
				}

			alienPosition += alienVelocity * msec;			// alien position
			alienrotation += alienrotationfactor * msec;	// alien planet rotation
			
			earthrotation += -0.00001f * msec;				// earth rotation
			shipPosition += shipVelocity*msec;				// ship position
			
			starmaprotation += 0.00001f*msec;				// starmap rotation

			// The ship respawns only with a 1 in 500 chance per frame once it is off the right
			// or the left edge. Slower speed goes with a larger scale: speed = 1 - scale, so scale 0.2 to 0.6
			// gives 0.8 to 0.4 px per ms.
			if (shipPosition.X > 2000 || shipPosition.X < -2000)
			{
				// The scale is rerolled on every frame spent off screen, so the last roll before a
				// successful respawn sets both size and speed.
				shipScale = 0.2f + (float)game.random.NextDouble() * 0.4f;
				if (game.random.Next(500)==1)
				{
					shipPosition.Y = 200 + game.random.Next(500);
					if (game.random.Next(2)==1)
					{
						shipVelocity.X = 1-shipScale;
						shipPosition.X = -2000;
					}
					else
					{
						shipVelocity.X = -(1-shipScale);
						shipPosition.X = 1600;
					}
				}
			}

			if (alienPosition.X > 2000 ||
				alienPosition.X < -800 ||
				alienPosition.Y > 1800 ||
				alienPosition.Y < -800 )
			{
				// Once the alien leaves its bounding box it reappears at one of five fixed entry
				// points, with scale 0.5 to 1.0 and a preset velocity and spin.
				alienScale = 0.5f + (float)game.random.NextDouble() * 0.5f;
				switch (game.random.Next(5))
				{
					case 0:
						alienPosition.X = 200;
						alienPosition.Y = -500;
						alienVelocity.X = +0.1f;
						alienVelocity.Y = +0.1f;
						alienrotationfactor = -0.0002f;
						break;
					case 1:
						alienPosition.X = 1400;
						alienPosition.Y = 1200;
						alienVelocity.X = -0.1f;
						alienVelocity.Y = -0.1f;
						alienrotationfactor = 0.0002f;
						break;
					case 2:
						alienPosition.X = -490;
						alienPosition.Y = 1400;
						alienVelocity.X = 0.1f;
						alienVelocity.Y = -0.2f;
						alienrotationfactor = -0.0001f;
						break;
					case 3:
						alienPosition.X = -700;
						alienPosition.Y = 500;
						alienVelocity.X = 0.1f;
						alienVelocity.Y = -0.01f;
						alienrotationfactor = -0.0003f;
						break;
					case 4:
						alienPosition.X = 1600;
						alienPosition.Y = 300;
						alienVelocity.X = -0.1f;
						alienVelocity.Y = +0.01f;
						alienrotationfactor = 0.0001f;
						break;
				}
			}

			// Alpha closes a share of 0.005 × msec of the gap per frame toward 255 or 0; a 16 ms
			// frame covers 8 percent, giving a soft fade within each 1000 ms blink phase.
			if (PressStartVisible)
				PressStartAlpha = MathHelper.Lerp(PressStartAlpha, 255,0.005f*msec);
			else PressStartAlpha = MathHelper.Lerp(PressStartAlpha, 0, 0.005f*msec);
			pressStartColor.A = (byte)PressStartAlpha;

			creditsscreen.Update(gameTime);
			optionsscreen.Update(gameTime);
			codescreen.Update(gameTime);
			helpscreen.Update(gameTime);
			highscorescreen.Update(gameTime);
			enternamescreen.Update(gameTime);

			if (teaserscreen != null)
				teaserscreen.Update(gameTime);
		}

		/// <summary>
		/// Zeichnet die Klasse.
		/// </summary>
		public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spritebatch)
		{
			game.GraphicsDevice.Clear(Color.Black);	// through backgound of menu
			spritebatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied); //Sort textures for batch drawing

			// The star map turns about its point (1024,1024), pinned to the centre (640,360) of
			// the 1280 × 720 view; the earth turns about its point (512,512), pinned to the
			// bottom-left corner.
			spritebatch.Draw(starmap, new Vector2(640, 360), null, Color.White, starmaprotation, new Vector2(1024,1024),1, SpriteEffects.None, 0);
			spritebatch.Draw(earth, new Vector2(0, 720), null, Color.White, earthrotation, new Vector2(512, 512), 1, SpriteEffects.None, 0);
			if (shipVelocity.X > 0)
				spritebatch.Draw(ship, shipPosition, null, Color.White, 0.0f, new Vector2(256, 256), shipScale, SpriteEffects.None, 0);
			else
				spritebatch.Draw(ship, shipPosition, null, Color.White, 0.0f, new Vector2(256, 256), shipScale, SpriteEffects.FlipHorizontally, 0);
			spritebatch.Draw(alien, alienPosition, null, Color.White, alienrotation, new Vector2(256, 256), alienScale, SpriteEffects.None, 0);

			// The heading sways by cos(HeadingRotation)/15, at most about 0.067 rad either side,
			// and HeadingAlpha keeps it invisible until the FADE_IN state raises it.
			spritebatch.Draw(heading, new Vector2(640, 230), null, new Color((byte)255, (byte)255, (byte)255, (byte)HeadingAlpha), (float)System.Math.Cos(HeadingRotation) / 15, new Vector2(512,256), HeadingScale + (float)System.Math.Sin(HeadingScaleOffset) /10, SpriteEffects.None, 0);
			
			if (game.StartPressed)
			{
				for (int i = 0; i < MenuEntrys.Count; i++)
					MenuEntrys[i].Draw(spritebatch);

				spritebatch.Draw(menuhelp, new Vector2(930, 420), null, HelpColor, 0.0f,Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			}
			else
			{
				spritebatch.Draw(game.m_PressStart, new Vector2(605, 520), pressStartColor);
				// The blanks in the text leave a gap for the button image drawn just before; the
				// string is drawn at half scale, so half its measured width is halved again to
				// centre it on x 640.
				spritebatch.DrawString(font, ("Press         Button"), new Vector2(640 - font.MeasureString("Press         Button").X / 2 * 0.5f, 540), pressStartColor, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			}

			creditsscreen.Draw(spritebatch);
			optionsscreen.Draw(spritebatch);
			codescreen.Draw(spritebatch);
			helpscreen.Draw(spritebatch);
			highscorescreen.Draw(spritebatch);
			enternamescreen.Draw(spritebatch);

			if (teaserscreen != null)
				teaserscreen.Draw(spritebatch);

			// The overlay is drawn last so it covers everything, sub-screens included, and it is
			// skipped in FADE_IN whatever FadeAlpha holds.
			if (FadeDir != FADE_IN)	// last for special coloring code
				spritebatch.Draw(game.blankTexture, new Rectangle(0, 0, 1280, 720), new Color((byte)0, (byte)0, (byte)0, (byte)FadeAlpha));
			spritebatch.End();
		}
	}
}
