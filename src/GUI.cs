/*
 * Draws the in-game HUD (fuel and life gauges, a talking head whose eyes follow the player's
 * velocity, a scoreboard that drops in and bounces, gem counters, remaining lives, arrows toward
 * gem portals, and alert flashes) and plays the countdown's timed sounds. Update advances every
 * timer by elapsed milliseconds and copies player and game state into cached strings, rectangles
 * and positions. Draw only reads that cached state. The scoreboard is drawn into its own render
 * target by DrawScoreBoard, which starts its own sprite batch and switches render targets, so it
 * belongs outside Draw's Begin/End; it redraws only while ScoreBoardsNeedsRenderUpdate is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public class GUI
    {
        /// <summary>
        /// Added to scoreboardvelocity per elapsed millisecond; a 16 ms frame adds 1.12 pixels per
        /// update.
        /// </summary>
        const float gravity = 0.07f;
        Color GemOverlayColor = Color.White;

        GemChaseGame game;
        SpriteFont GUIFont, ScoreBoardFont;
        Texture2D OverlayTex, GemBoardTex, MonitorTex, ScoreboardTex, FuelTex, LifeTex, SpaceShipTex, CircleTex, GemOverlay, Arrow, AlertLampTex;
        Color ArrowColor = new Color(255, 255, 255, 100);
        /// <summary>
        /// Milliseconds left in the gem flash; Update turns it into GemOverlayAlpha, fading
        /// linearly from 255 to 0 over 1000 ms.
        /// </summary>
        int GemOverlayTimer;
        Vector2 GemOverlayPosition;
        float GemOverlayAlpha;
        /// <summary>
        /// 512x512 offscreen image of the scoreboard, redrawn only when its text or text scale
        /// changes.
        /// </summary>
        RenderTarget2D ScoreBoardRT;
        /// <summary>
        /// Cleared and rebuilt on every Update, so Draw shows only the arrows of the latest frame.
        /// </summary>
        List<ArrowRecord> Arrows = new List<ArrowRecord>();

        Texture2D Head, Eye;
        /// <summary>
        /// Float frame index from 0 up to 16 into the current 16-frame strip; it wraps to 0 on
        /// reaching 16.
        /// </summary>
        float HeadAnimFrame;
        /// <summary>
        /// Selects one of the five strips in HeadTalkAnim: 0 to 2 are talk strips, 3 and 4 idle
        /// strips, and -1 draws the still Head texture.
        /// </summary>
        int HeadAnimKind;
        float HeadAnimSpeed;
        List<Texture2D> HeadTalkAnim = new List<Texture2D>();

        /// <summary>
        /// Remaining talk time in ms. It is checked only when a loop ends, so talking can overrun
        /// by up to one loop.
        /// </summary>
        int AnimDuration;
        int AnimStartDelay;
        /// <summary>
        /// Decides which strip follows each finished loop; set by StartHeadTalkAnimation and zeroed
        /// by StopHeadTalkAnimation.
        /// </summary>
        byte AnimType;
        /// <summary>
        /// Sine phase for the bonus-level text; grows 0.01 radians per ms, giving a blink period of
        /// about 628 ms.
        /// </summary>
        float BonusLevelBlinkTimer;
        /// <summary>
        /// Counts down from 400 ms after an alert; AlertAlpha falls with it from 255 to 0.
        /// </summary>
        float AlertLightTimer;
        float AlertAlpha;

        /// <summary>
        /// Pixels per update. With ScoreboardPos.Y starting at -600, the board falls into view and
        /// bounces at -100.
        /// </summary>
        float scoreboardvelocity = 2f;
        /// <summary>
        /// Last shown score and seconds, used to skip work until they change. iScore starts at -1,
        /// so the first UpdateScore builds the text for any score other than -1.
        /// </summary>
        int iScore, iSeconds;
        float scoreboardrotation;
        bool ScoreBoardsNeedsRenderUpdate = true;
        /// <summary>
        /// Last seen fuel and health. Starting at 0, the first nonzero value sizes the gauges.
        /// </summary>
        float PlayerFuel, PlayerLife;
        float circlerotation1, circlerotation2, circlerotation3, circlerotation4;

        /// <summary>
        /// GemTextPos and GemOverlayPos values are offsets from GemBoardPos, one per gem row, about
        /// 30 pixels apart. The eye offsets are relative to HeadPosition, and the right eye sits 31
        /// pixels right of the left one.
        /// </summary>
        Vector2 
            MonitorPos = Vector2.Zero, 
            GemBoardPos = Vector2.Zero, 
            GemTextPos1 = new Vector2(38, 1),
            GemTextPos2 = new Vector2(38, 31),
            GemTextPos3 = new Vector2(38, 62),
            GemTextPos4 = new Vector2(38, 93),
            GemTextPos5 = new Vector2(38, 123),
            GemTextPos6 = new Vector2(38, 154),
            GemOverlayPos1 = new Vector2(97, 14),
            GemOverlayPos2 = new Vector2(97, 44),
            GemOverlayPos3 = new Vector2(97, 75),
            GemOverlayPos4 = new Vector2(97, 105),
            GemOverlayPos5 = new Vector2(97, 136),
            GemOverlayPos6 = new Vector2(97, 167),
            Life1Pos = new Vector2(120, 140),
            Life2Pos = new Vector2(130, 190),
            Life3Pos = new Vector2(100, 230),
            Life4Pos = new Vector2(45, 244),
            HeadPosition = Vector2.Zero,
            LeftEyePosition = new Vector2(44,45),
            DestLeftEyePosition = new Vector2(44,45),
            RightEyePosition = Vector2.Zero,
            LeftEyeOffset = new Vector2(44,45),
            RightEyeOffset = new Vector2(31,0),
            LookOffset = Vector2.Zero;

        string GemText1 = "", GemText2 = "", GemText3 = "", GemText4 = "", GemText5 = "", GemText6="",
               Score = "", CountDownMinutes = "", CountDownSeconds = "";

        /// <summary>
        /// Draw scales for the scoreboard text. Setting one above its resting value (1, 1 or 2.2)
        /// makes Update shrink it back, which gives a pulse.
        /// </summary>
        public float ScoreSize = 1f, SecondsSize = 1f, MinutesSize = 2.2f;
        /// <summary>
        /// ScoreboardPos starts 600 pixels above the screen top. origin is the pivot for the
        /// rotating circles. originscoreboardtex shifts the render target 200 pixels left of
        /// ScoreboardPos.
        /// </summary>
        Vector2
            Circle1Pos = new Vector2(60, 185),
            Circle3Pos = new Vector2(92, 645),
            ScoreboardPos = new Vector2(915, -600),
            ScorePos = new Vector2(263, 235),
            MinutesPos = new Vector2(76, 228),
            SecondsPos = new Vector2(130, 235),
            AlertPos = Vector2.Zero,
            origin = new Vector2(128, 128),
            originscoreboard = new Vector2(0, 0),
            originscoreboardtex = new Vector2(200, 0),
            scoreorigin = Vector2.Zero,
            minutesorigin = Vector2.Zero,
            secondsorigin = Vector2.Zero;
        /// <summary>
        /// Alpha 200 out of 255, used for the gauges under non-premultiplied blending.
        /// </summary>
        Color HalfTransparent = new Color(255, 255, 255, 200);

        /// <summary>
        /// Crop and screen position of the fuel and life bars, recomputed only when the player's
        /// value changes.
        /// </summary>
        Rectangle FuelSourceRect, LifeSourceRect;
        Vector2 FuelDestPos, LifeDestPos;

        /// <summary>
        /// Places the gem board and monitor relative to the title-safe area's bottom-right corner,
        /// and the head 5 pixels right and 10 down from the monitor. Both eyes start at their
        /// resting target so they don't glide in on the first frame. Every texture key must exist
        /// in the dictionary, or the indexer throws KeyNotFoundException.
        /// </summary>
        public GUI(GemChaseGame game, Dictionary<string, Texture2D> m_GUITextures, SpriteFont font, SpriteFont scoreboardfont)
        {
            this.game = game;
            GUIFont = font;
            GemBoardPos.X = game.GraphicsDevice.Viewport.TitleSafeArea.Right - 132;
            GemBoardPos.Y = game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 196;

            MonitorPos.X = game.GraphicsDevice.Viewport.TitleSafeArea.Right - 200;
            MonitorPos.Y = game.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 450;
            HeadPosition.X = MonitorPos.X + 5;
            HeadPosition.Y = MonitorPos.Y + 10;

            DestLeftEyePosition = HeadPosition + LeftEyeOffset + LookOffset;
            LeftEyePosition = DestLeftEyePosition;

            RightEyePosition = LeftEyePosition + RightEyeOffset;

            ScoreBoardFont = scoreboardfont;
            iScore = -1;

            OverlayTex = m_GUITextures["GUIOverlay"];
            FuelTex = m_GUITextures["GUIFuel"];
            LifeTex = m_GUITextures["GUILife"];
            SpaceShipTex = m_GUITextures["GUILives"];
            CircleTex = m_GUITextures["GUICircle"];
            GemBoardTex = m_GUITextures["GUIGemBoard"];
            ScoreboardTex = m_GUITextures["GUIScoreboard"];
            MonitorTex = m_GUITextures["GUIMonitor"];
            GemOverlay = m_GUITextures["GUIGemOverlay"];
            AlertLampTex = m_GUITextures["GUIAlertLamp"];
            Head = m_GUITextures["HeadStandard"];
            Arrow = m_GUITextures["GUIArrow"];
            Eye = m_GUITextures["HeadEye"];
            // The load order defines the strips: talk, talk2, talk3, idle, idle2, 16 frames each,
            // 80 textures in all. Draw indexes them as HeadAnimKind * 16 + frame.
            for (int i = 1; i < 17; i++)
            {
                HeadTalkAnim.Add(m_GUITextures["HeadTalk_"+i.ToString()]);
            }
            for (int i = 1; i < 17; i++)
            {
                HeadTalkAnim.Add(m_GUITextures["HeadTalk2_" + i.ToString()]);
            }
            for (int i = 1; i < 17; i++)
            {
                HeadTalkAnim.Add(m_GUITextures["HeadTalk3_" + i.ToString()]);
            }
            for (int i = 1; i < 17; i++)
            {
                HeadTalkAnim.Add(m_GUITextures["HeadIdle_" + i.ToString()]);
            }
            for (int i = 1; i < 17; i++)
            {
                HeadTalkAnim.Add(m_GUITextures["HeadIdle2_" + i.ToString()]);
            }

            // Uses the back buffer's format and no depth buffer, since only sprites are drawn into
            // it.
            ScoreBoardRT = new RenderTarget2D(game.GraphicsDevice, 512, 512, false, game.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);
            HeadAnimKind = -1;
            HeadAnimFrame = 0;
            GemOverlayAlpha = 0f;
            GemOverlayTimer = 0;
        }

        public void UnloadContent()
        {
            ScoreBoardRT.Dispose();
        }

        /// <summary>
        /// GemType 1 to 6 picks the row of the flash; any other value keeps the last position.
        /// Alpha starts at 0 and Update rescales it from the timer, so after 250 ms it is 255 *
        /// 0.75 = 191.25.
        /// </summary>
        public void StartGUIGemOverlayEffect(int GemType, Color color)
        {
            GemOverlayAlpha = 0f;
            GemOverlayColor = color;
            GemOverlayTimer = 1000;
            switch (GemType)
            {
                case 1:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos1;
                    break;
                case 2:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos2;
                    break;
                case 3:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos3;
                    break;
                case 4:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos4;
                    break;
                case 5:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos5;
                    break;
                case 6:
                    GemOverlayPosition = GemBoardPos + GemOverlayPos6;
                    break;
            }
        }
        /// <summary>
        /// Sets kind 0, not -1. Strip 0 keeps playing until the frame wraps; then AnimType 0
        /// matches no case, and AnimDuration 0 is under 300, so the head returns to still.
        /// </summary>
        public void StopHeadTalkAnimation()
        {
            HeadAnimKind = 0;
            HeadAnimFrame = 0;
            AnimDuration = 0;
            AnimStartDelay = 0;
            AnimType = 0;
        }

        /// <summary>
        /// Sets the first strip and speed for types 1 to 4; other types leave both as they were.
        /// HeadAnimFrame is not reset, so a running loop continues from its current frame. At type
        /// 3's 0.06 frames per ms a loop lasts about 267 ms.
        /// </summary>
        public void StartHeadTalkAnimation(byte animType, int animStartDelay, int animDuration)
        {
            AnimType = animType;
            AnimDuration = animDuration;
            AnimStartDelay = animStartDelay;
            switch (AnimType)
            {
                case 1:
                    HeadAnimKind = 1;
                    HeadAnimSpeed = 0.04f;
                    break;
                case 2:
                    HeadAnimKind = 0;
                    HeadAnimSpeed = 0.05f;
                    break;
                case 3:
                    HeadAnimKind = 1;
                    HeadAnimSpeed = 0.06f;
                    break;
                case 4:
                    HeadAnimKind = 2;
                    HeadAnimSpeed = 0.05f;
                    break;
            }
        }

        public void Update(GameTime gameTime)
        {
            // Only the Milliseconds component of the elapsed time (0 to 999); every timer below is
            // scaled by it.
            int iMillisecondsPerFrame = gameTime.ElapsedGameTime.Milliseconds;

            if (game.bBonusLevel)
            {
                BonusLevelBlinkTimer += 0.01f * iMillisecondsPerFrame;
            }
            
            if (AlertLightTimer >= 0f)
            {
                AlertLightTimer -= iMillisecondsPerFrame;
                if (AlertLightTimer < 0f)
                    AlertLightTimer = 0f;
                // Linear fade: at 100 ms left the alpha is 255 * 0.25 = 63.75.
                AlertAlpha = 255f * (AlertLightTimer / 400f);
            }

            if (GemOverlayTimer >= 0)
            {
                GemOverlayTimer -= iMillisecondsPerFrame;
                if (GemOverlayTimer < 0)
                    GemOverlayTimer = 0;
                GemOverlayAlpha = 255f * (GemOverlayTimer / 1000f);
            }

            // Kinds 3 and 4 are the idle loops and -1 is the still head. From the still head there
            // is a 1 in 150 chance per update of starting an idle loop at a slow speed; the loops
            // advance with the talk kinds below.
            if (HeadAnimKind == -1)
            {
                if (game.random.Next(150) == 1)
                {
                    HeadAnimKind = 3 + game.random.Next(2);
                    HeadAnimSpeed = 0.005f;
                }
            }
  

            // While the start delay runs, neither the frame nor AnimDuration moves, so the delay
            // does not eat into the talk time.
            if (AnimStartDelay > 0)
                AnimStartDelay -= iMillisecondsPerFrame;
            else
            {
                if (HeadAnimKind >= 0)
                {
                    // At speed 0.05 and 16 ms per frame this adds 0.8 frames, so one 16-frame loop
                    // takes 20 updates.
                    HeadAnimFrame += HeadAnimSpeed * iMillisecondsPerFrame;
                    AnimDuration -= iMillisecondsPerFrame;
                    // At the end of a loop, type 1 picks a random talk strip from 0 to 2 and types
                    // 2 to 4 each repeat a fixed strip. Idle loops pass through here too, so once
                    // AnimDuration has dropped under 300 they end after one pass.
                    if (HeadAnimFrame >= 16)
                    {
                        HeadAnimFrame = 0;

                        switch (AnimType)
                        {
                            case 1:
                                HeadAnimKind = game.random.Next(3);
                                break;
                            case 2:
                                HeadAnimKind = 0;
                                break;
                            case 3:
                                HeadAnimKind = 1;
                                break;
                            case 4:
                                HeadAnimKind = 2;
                                break;
                        }
                        // New random speed of 0.02 to 0.07 frames per ms, so each loop lasts about
                        // 229 to 800 ms.
                        HeadAnimSpeed = 0.02f + (0.05f * (float)game.random.NextDouble());
                        if (AnimDuration < 300)
                            HeadAnimKind = -1;
                    }
                }
            }

            // Eyes look in the direction of motion; Y is negated because screen Y grows downward.
            // A velocity of 0.01 on X shifts the eye target 15 pixels.
            LookOffset.X = game.player.Velocity.X * 1500;
            LookOffset.Y = -game.player.Velocity.Y * 2000;

            DestLeftEyePosition = HeadPosition + LeftEyeOffset + LookOffset;
            // Each update moves the eyes 0.004 * ms of the way to their target; a 16 ms frame
            // covers 6.4 % of the remaining gap.
            LeftEyePosition.X = MathHelper.Lerp(LeftEyePosition.X, DestLeftEyePosition.X, 0.004f * iMillisecondsPerFrame);
            LeftEyePosition.Y = MathHelper.Lerp(LeftEyePosition.Y, DestLeftEyePosition.Y, 0.004f * iMillisecondsPerFrame);
            RightEyePosition = LeftEyePosition + RightEyeOffset;

            // Falls under gravity; on passing -100 it is clamped there and its velocity is
            // reversed at 80 %, so each bounce is lower until the board rests at -100.
            scoreboardvelocity += gravity * gameTime.ElapsedGameTime.Milliseconds;
            ScoreboardPos.Y += scoreboardvelocity;
            if (ScoreboardPos.Y > -100)
            {
                ScoreboardPos.Y = -100;
                scoreboardvelocity *= -0.8f;
            }
            scoreboardrotation += 0.001f * gameTime.ElapsedGameTime.Milliseconds;

            // Shrinks 0.005 per ms, so a seconds pulse from 1.5 settles in 100 ms and a minutes
            // pulse from 4 to 2.2 settles in 360 ms. The origin is half the unscaled text size, so
            // the text scales about its centre, and every step forces a scoreboard redraw.
            if (ScoreSize > 1f)
            {
                ScoreSize -= 0.005f * gameTime.ElapsedGameTime.Milliseconds;
                if (ScoreSize < 1f)
                    ScoreSize = 1f;
                scoreorigin = ScoreBoardFont.MeasureString(Score) / 2;
                ScoreBoardsNeedsRenderUpdate = true;
            }
            if (SecondsSize > 1f)
            {
                SecondsSize -= 0.005f * gameTime.ElapsedGameTime.Milliseconds;
                if (SecondsSize < 1f)
                    SecondsSize = 1f;

                secondsorigin = ScoreBoardFont.MeasureString(CountDownSeconds) / 2;
                ScoreBoardsNeedsRenderUpdate = true;
            }

            // The alert lamp travels with the bouncing scoreboard, 205 pixels left of it and 177
            // below.
            AlertPos = new Vector2(ScoreboardPos.X - 205, ScoreboardPos.Y + 177);

            if (MinutesSize > 2.2f)
            {
                MinutesSize -= 0.005f * gameTime.ElapsedGameTime.Milliseconds;
                if (MinutesSize < 2.2f)
                    MinutesSize = 2.2f;

                minutesorigin = ScoreBoardFont.MeasureString(CountDownMinutes) / 2;
                ScoreBoardsNeedsRenderUpdate = true;
            }

            // Treats Fuel as a percentage and crops the top of the texture, so the bar's bottom
            // stays near Y 629. At 50, the crop starts at Y 206 with height 206, and it is drawn
            // at Y 422.5.
            if (game.player.Fuel != PlayerFuel)
            {
                PlayerFuel = game.player.Fuel;

                FuelSourceRect.X = 0;

                FuelSourceRect.Y = (int)(413 - (413 * (PlayerFuel / 100f)));
                FuelSourceRect.Width = 64;
                FuelSourceRect.Height = (int)(413 * (PlayerFuel / 100f));
                FuelDestPos.X = 122;
                FuelDestPos.Y = 629 - 413 * (PlayerFuel / 100f);
            }

            // Same scheme as fuel, with a 368-pixel texture whose bottom stays near Y 618, at X
            // 89.
            if (game.player.Health != PlayerLife)
            {
                PlayerLife = game.player.Health;

                LifeSourceRect.X = 0;

                LifeSourceRect.Y = (int)(368 - (368 * (PlayerLife / 100f)));
                LifeSourceRect.Width = 64;
                LifeSourceRect.Height = (int)(368 * (PlayerLife / 100f));
                LifeDestPos.X = 89;
                LifeDestPos.Y = 618 - 368 * (PlayerLife / 100f);
            }

            circlerotation1 += 0.001f * iMillisecondsPerFrame;
            circlerotation2 -= 0.002f * iMillisecondsPerFrame;
            circlerotation3 -= 0.001f * iMillisecondsPerFrame;
            circlerotation4 += 0.0015f * iMillisecondsPerFrame;

            Arrows.Clear();

            Vector3 ScreenPosition = Vector3.Zero;
            // For each gem portal whose CanSpawn is false, adds an arrow pointing from the player
            // toward its SpawnObject when that is more than 7 world units away.
            for (int i = 0; i < game.ObjectManager.SpawnPortals.Count; i++)
            {
                if ((game.ObjectManager.SpawnPortals[i] as SpawnPortal).portalType == PortalType.GemPortal)
                    if (!(game.ObjectManager.SpawnPortals[i] as SpawnPortal).CanSpawn)
                    {
                        float distance = Vector3.Distance(game.player.Position, 
                            (game.ObjectManager.SpawnPortals[i] as SpawnPortal).SpawnObject.Position);
                        if (distance > 7)
                        {
                            // Y differences are negated so the angle matches sprite rotation on a
                            // Y-down screen. The arrow sits 4 world units from the player along
                            // that direction, and the negated sine undoes the flip before
                            // projecting to screen space.
                            float angle = (float)Math.Atan2(-(game.ObjectManager.SpawnPortals[i] as SpawnPortal).SpawnObject.Position.Y - 
                                -game.player.Position.Y,
                                (game.ObjectManager.SpawnPortals[i] as SpawnPortal).SpawnObject.Position.X - 
                                game.player.Position.X);
                            ScreenPosition.X = game.player.Position.X + (float)Math.Cos(angle) * 4;
                            ScreenPosition.Y = game.player.Position.Y - (float)Math.Sin(angle) * 4;
                            ScreenPosition.Z = 0;
                            ScreenPosition = game.GraphicsDevice.Viewport.Project(ScreenPosition, game.cam.Projection, game.cam.View, Matrix.Identity);
                            // Z is overwritten with the angle only after projection, so the
                            // projected depth is discarded.
                            ScreenPosition.Z = angle;

                            ArrowRecord record = new ArrowRecord();
                            record.angle = angle;
                            record.position = new Vector2(ScreenPosition.X, ScreenPosition.Y);
                            // Fades in 15 alpha per unit beyond 7 and caps at 100: distance 10
                            // gives 45, and 100 is reached from about 13.7 units.
                            record.color = new Color(255, 255, 255, (int)(Math.Min(100, (distance - 7) * 15)));
                            Arrows.Add(record);
                        }
                    }
            }
            // Refreshes the scoreboard strings after the pulse shrinking above, so a new pulse
            // starts from its full size on the next update.
            UpdateScore();
            UpdateTime();
        }

        /// <summary>
        /// Not called from Update. Builds "collected/needed" for each of the six gem rows and
        /// centres it on X 38 by subtracting half its width: a 20-pixel string lands at X 28. Both
        /// game arrays need at least six entries.
        /// </summary>
        public void UpdateGemPos()
        {
            GemText1 = game.CollectedGems[0].ToString() + "/" + game.NeededGems[0].ToString();
            GemTextPos1.X = 38 - GUIFont.MeasureString(GemText1).X / 2;

            GemText2 = game.CollectedGems[1].ToString() + "/" + game.NeededGems[1].ToString();
            GemTextPos2.X = 38 - GUIFont.MeasureString(GemText2).X / 2;

            GemText3 = game.CollectedGems[2].ToString() + "/" + game.NeededGems[2].ToString();
            GemTextPos3.X = 38 - GUIFont.MeasureString(GemText3).X / 2;

            GemText4 = game.CollectedGems[3].ToString() + "/" + game.NeededGems[3].ToString();
            GemTextPos4.X = 38 - GUIFont.MeasureString(GemText4).X / 2;

            GemText5 = game.CollectedGems[4].ToString() + "/" + game.NeededGems[4].ToString();
            GemTextPos5.X = 38 - GUIFont.MeasureString(GemText5).X / 2;

            GemText6 = game.CollectedGems[5].ToString() + "/" + game.NeededGems[5].ToString();
            GemTextPos6.X = 38 - GUIFont.MeasureString(GemText6).X / 2;
        }

        public void UpdateScore()
        {
            if (iScore != game.player.Score)
            {
                iScore = game.player.Score;
                Score = iScore.ToString();
                scoreorigin = ScoreBoardFont.MeasureString(Score) / 2;
                ScoreBoardsNeedsRenderUpdate = true;
            }
        }

        /// <summary>
        /// The countdown freezes while the level is complete, the game is over, paused or inactive,
        /// or LevelCompleteTimer is running. The rest runs only when the whole-second value
        /// changes, so its sounds and effects fire once per displayed second.
        /// </summary>
        public void UpdateTime()
        {
            if (game.GameIsLevelComplete || game.GameIsGameOver || game.GameIsPaused || !game.GameIsActive)
                return;
            if (game.LevelCompleteTimer > 0)
                return;

            if (iSeconds != (int)game.TimeCountdown)
            {
                // The cast truncates toward zero, and negatives are clamped, so the display stops
                // at 0:00.
                iSeconds = (int)game.TimeCountdown;
                if (iSeconds < 0)
                    iSeconds = 0;

                // Plays one of two speech clips, chosen at random, when exactly 60 seconds remain.
                if (iSeconds == 60)
                    game.player.PlaySpeech(16 + game.random.Next(2), 1f, true);

                {
                    // Only a change of the minute string triggers the larger minutes pulse. 125
                    // seconds shows "2" and "05".
                    int minutesRemaining = iSeconds / 60;
                    if (minutesRemaining.ToString() != CountDownMinutes)
                    {
                        CountDownMinutes = (iSeconds / 60).ToString();
                        MinutesSize = 4f;
                    }
                }
                
                if (iSeconds % 60 < 10)
                    CountDownSeconds = "0" + (iSeconds % 60).ToString();
                else CountDownSeconds = (iSeconds % 60).ToString();
                SecondsSize = 1.5f;

                secondsorigin = ScoreBoardFont.MeasureString(CountDownSeconds) / 2;
                minutesorigin = ScoreBoardFont.MeasureString(CountDownMinutes) / 2;

                // Outside bonus levels this sound plays on each of the last 20 seconds, including
                // 0.
                if (!game.bBonusLevel && iSeconds <= 20)
                    game.PlaySound(14, 1f);

                // Whenever an update lands on 0, the player loses 150 life on a normal level, or
                // the bonus level is completed.
                if (iSeconds == 0)
                {
                    if (!game.bBonusLevel)
                        game.player.DrainLife(150);
                    else
                    {
                        game.BonusLevelComplete();
                    }
                }

                // Each second while any alert condition holds, plays the alert sound and restarts
                // the 400 ms lamp fade once the previous flash is at or below 5 ms.
                if (game.MeteorTimer > 0 || game.StationPercentStatus < 20 || game.SelfDestructionTimer > 0)
                {
                    game.PlaySound(18, 0.5f);
                    if (AlertLightTimer <= 5f)
                    {
                        AlertLightTimer = 400f;
                        AlertAlpha = 0f;
                    }
                }

                ScoreBoardsNeedsRenderUpdate = true;
            }
        }

        /// <summary>
        /// Clears the target to transparent so that only the board and its text show when it is
        /// composited. The board texture is drawn at 0.7 scale, and the three strings are centred
        /// on their origins at their pulse scales. The back buffer is restored before the flag is
        /// cleared.
        /// </summary>
        void RenderScoreBoard(SpriteBatch spriteBatch)
        {
            game.GraphicsDevice.SetRenderTarget(ScoreBoardRT);
            game.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(ScoreboardTex, Vector2.Zero, null, Color.White, 0f, originscoreboard, 0.7f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(ScoreBoardFont, Score, ScorePos,
                Color.LightGreen, 0f, scoreorigin, ScoreSize, SpriteEffects.None, 0);

            spriteBatch.DrawString(ScoreBoardFont, CountDownMinutes, MinutesPos,
                Color.LightGreen, 0f, minutesorigin, MinutesSize, SpriteEffects.None, 0);
            spriteBatch.DrawString(ScoreBoardFont, CountDownSeconds, SecondsPos,
                Color.LightGreen, 0f, secondsorigin, SecondsSize, SpriteEffects.None, 0);
            spriteBatch.End();
            game.GraphicsDevice.SetRenderTarget(null);

            ScoreBoardsNeedsRenderUpdate = false;
        }

        public void DrawScoreBoard(SpriteBatch spriteBatch)
        {
            if (ScoreBoardsNeedsRenderUpdate)
                RenderScoreBoard(spriteBatch);
        }

        /// <summary>
        /// Deferred sorting draws in call order, so the gauges, head and eyes come first and the
        /// monitor and full-screen overlay drawn after them cover their edges.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(FuelTex, FuelDestPos, FuelSourceRect, HalfTransparent);
            spriteBatch.Draw(LifeTex, LifeDestPos, LifeSourceRect, HalfTransparent);
            // Update resets the frame to 0 on reaching 16, so the truncated frame stays within the
            // current strip.
            if (HeadAnimKind >= 0)
                spriteBatch.Draw(HeadTalkAnim[(HeadAnimKind * 16) + (int)HeadAnimFrame],
                    HeadPosition, Color.White);
            else
                spriteBatch.Draw(Head, HeadPosition, Color.White);

            spriteBatch.Draw(Eye, LeftEyePosition, Color.White);
            spriteBatch.Draw(Eye, RightEyePosition, Color.White);

            spriteBatch.Draw(MonitorTex, MonitorPos, Color.White);

            spriteBatch.Draw(OverlayTex, Vector2.Zero, Color.White);

            // With the 200-pixel origin, the board's left edge is at X 715.
            spriteBatch.Draw(ScoreBoardRT, ScoreboardPos, null, Color.White, 0f, originscoreboardtex, 1f, SpriteEffects.None, 0f);

            if (!game.bBonusLevel)
            {
                spriteBatch.DrawString(ScoreBoardFont, "Stationstatus: " + game.StationPercentStatus.ToString() + "%",
                    ScoreboardPos + new Vector2(-150, 265), Color.LightGreen);
            }

            if(game.bBonusLevel)
            {
                // Alpha follows (0.5 + sin / 2) * 255, pulsing between 0 and 255.
                spriteBatch.DrawString(ScoreBoardFont, "BONUS LEVEL",
                    new Vector2(150, 100), 
                    new Color(50, 250, 50, (int)((0.5 + (Math.Sin(BonusLevelBlinkTimer) / 2)) * 255)));
            }

            // Centred on AlertPos with a (64, 64) origin at 0.7 scale.
            spriteBatch.Draw(AlertLampTex, AlertPos, null, Color.White, 0f, new Vector2(64, 64), 0.7f, SpriteEffects.None, 0f);

            spriteBatch.Draw(CircleTex, Circle1Pos, null, Color.White, circlerotation1, origin, 0.5f, SpriteEffects.None, 0f);
            spriteBatch.Draw(CircleTex, Circle3Pos, null, Color.White, circlerotation3, origin, 0.3f, SpriteEffects.None, 0f);

            // Up to four ship icons, one per remaining life; more lives still show four.
            if (game.player.Lives >= 1)
                spriteBatch.Draw(SpaceShipTex, Life1Pos, Color.White);
            if (game.player.Lives >= 2)
                spriteBatch.Draw(SpaceShipTex, Life2Pos, Color.White);
            if (game.player.Lives >= 3)
                spriteBatch.Draw(SpaceShipTex, Life3Pos, Color.White);
            if (game.player.Lives >= 4)
                spriteBatch.Draw(SpaceShipTex, Life4Pos, Color.White);

            spriteBatch.Draw(GemBoardTex, GemBoardPos, Color.White);
            spriteBatch.DrawString(GUIFont, GemText1, GemBoardPos + GemTextPos1, Color.Black);
            spriteBatch.DrawString(GUIFont, GemText2, GemBoardPos + GemTextPos2, Color.Black);
            spriteBatch.DrawString(GUIFont, GemText3, GemBoardPos + GemTextPos3, Color.Black);
            spriteBatch.DrawString(GUIFont, GemText4, GemBoardPos + GemTextPos4, Color.Black);
            spriteBatch.DrawString(GUIFont, GemText5, GemBoardPos + GemTextPos5, Color.Black);
            spriteBatch.DrawString(GUIFont, GemText6, GemBoardPos + GemTextPos6, Color.Black);

            // Each arrow rotates about its (32, 32) origin by the angle stored in Update.
            for (int i = 0; i < Arrows.Count; i++)
                spriteBatch.Draw(Arrow, Arrows[i].position, null, Arrows[i].color, Arrows[i].angle,
                    new Vector2(32, 32), 1, SpriteEffects.None, 0);

            // The gem flash is tinted with the color from StartGUIGemOverlayEffect, at 3x scale,
            // with its fading alpha.
            if (GemOverlayTimer > 0)
                spriteBatch.Draw(GemOverlay, GemOverlayPosition, null,
                    new Color(GemOverlayColor.R, GemOverlayColor.G, GemOverlayColor.B, (byte)GemOverlayAlpha), 0f,
                    new Vector2(32, 32), 3f, SpriteEffects.None, 0f);

            // Reuses the gem overlay texture, red and at 13x scale, as the alert flash around the
            // lamp.
            if(AlertLightTimer > 0f)
                spriteBatch.Draw(GemOverlay, AlertPos, null,
                    new Color(255, 0, 0, (int)AlertAlpha), 0f,
                    new Vector2(32, 32), 13f, SpriteEffects.None, 0f);

            spriteBatch.End();
        }
    }
}
