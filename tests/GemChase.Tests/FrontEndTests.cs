/*
 * Drives the game's front end through TestGame by running frames, pressing keys and waiting on
 * state conditions, then checks the game state, screen flags, volumes and saved high scores. Each
 * test builds its own TestGame in a using block so it is disposed even when an assertion fails.
 * Most tests start from GoToTitleMenu, so menu navigation counts Down presses from the first
 * entry. Screens are read through TestGame.Field by a string name, so those strings must match the
 * field names.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    public class FrontEndTests
    {
        [Fact]
        public void TrialStartShowsBothLogosThenTheTitleScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.RunOneFrame();
                Assert.Equal(GameState.gsFenvilinLogo, game.gameState);
                // Each logo must hand over to the next state with no input at all.
                game.RunUntil(() => game.gameState != GameState.gsFenvilinLogo);
                Assert.Equal(GameState.gsAlleLixLogo, game.gameState);
                game.RunUntil(() => game.gameState != GameState.gsAlleLixLogo);
                Assert.Equal(GameState.gsMenuWaitForStartButton, game.gameState);
                // Only Start leaves the press-start page.
                game.Press(Keys.Space);
                Assert.Equal(GameState.gsMenuWaitForStartButton, game.gameState);
                game.Press(Keys.Enter);
                Assert.Equal(GameState.gsMenu, game.gameState);
                // Enter both moves on to the menu and sets StartPressed.
                Assert.True(game.StartPressed);
            }
        }

        [Fact]
        public void FullVersionPlaysTheIntroWhichASkips()
        {
            using (TestGame game = new TestGame(trial: false))
            {
                // Without the trial flag the intro must be reached; 30 is the bound passed to this
                // wait.
                game.RunUntil(() => game.gameState == GameState.gsIntro, 30);
                // A few frames run first so Space arrives while the intro is already playing.
                game.RunFrames(5);
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsMenuWaitForStartButton);
            }
        }

        [Fact]
        public void EachTrialMenuEntryOpensItsScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                Titlescreen title = game.titlescreen;
                // Trial order: Start, Options, Highscores, Help, Unlock, Credits, Exit.
                string[] screens = { "optionsscreen", "highscorescreen", "helpscreen", null, "creditsscreen" };
                for (int i = 0; i < screens.Length; i++)
                {
                    game.Press(Keys.Down);
                    if (screens[i] == null)
                        continue;
                    // The 60 here and the 90 on Back are passed to Press for the screen
                    // transitions, and the IsActive checks rely on them.
                    game.Press(Keys.Space, 60);
                    object screen = TestGame.Field<object>(title, screens[i]);
                    Assert.True(TestGame.Field<bool>(screen, "IsActive"), screens[i]);
                    game.Press(Keys.Back, 90);
                    Assert.False(TestGame.Field<bool>(screen, "IsActive"), screens[i]);
                }
                // Unlock buys nothing: the local profile is not on LIVE.
                Assert.True(Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode);
            }
        }

        [Fact]
        public void OptionsChangeTheVolumes()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                game.Press(Keys.Down);
                game.Press(Keys.Space, 60);
                float music = game.MusicVolume;
                // Selecting the first option must change the music volume and carry it to
                // MediaPlayer.Volume to three decimal places.
                game.Press(Keys.Space);
                Assert.NotEqual(music, game.MusicVolume);
                Assert.Equal(game.MusicVolume, Microsoft.Xna.Framework.Media.MediaPlayer.Volume, 3);
                float sound = game.SoundVolume;
                // The next row down holds the sound volume.
                game.Press(Keys.Down);
                game.Press(Keys.Space);
                Assert.NotEqual(sound, game.SoundVolume);
            }
        }

        [Fact]
        public void AnEnteredNameIsSavedInScoreOrder()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                // Saved scores of 9000 and 100 bracket the new 5000, so it must be stored between
                // them.
                game.Highscores = new List<HighscoreEntry> { new HighscoreEntry { Name = "low", Score = 100, Level = 1 }, new HighscoreEntry { Name = "top", Score = 9000, Level = 5 } };
                game.SaveHighscoresToDisc();
                game.ActScore.Score = 5000;
                game.ActScore.Level = 3;
                game.BackToMenu(true);
                game.RunFrames(60);
                game.Press(Keys.Up);
                game.Press(Keys.Space);
                // Up, Space and Enter produce the name "a" checked below, and the highscore screen
                // must be open afterwards.
                game.Press(Keys.Enter, 90);
                Assert.True(game.titlescreen.highscorescreen.IsActive);

                // Clearing the list first makes the order come from disc rather than from memory.
                game.Highscores.Clear();
                game.LoadHighscoresFromDisc();
                Assert.Equal(new[] { "top", "a", "low" }, game.Highscores.ConvertAll(h => h.Name).ToArray());
                // The level 3 from ActScore must stay with the middle entry.
                Assert.Equal(3, game.Highscores[1].Level);
            }
        }

        [Fact]
        public void TrialExitOpensTheTeaser()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                // Six Downs from Start reach Exit, the seventh trial entry.
                for (int i = 0; i < 6; i++)
                    game.Press(Keys.Down);
                game.Press(Keys.Space, 60);
                object teaser = TestGame.Field<object>(game.titlescreen, "teaserscreen");
                Assert.NotNull(teaser);
                Assert.True(TestGame.Field<bool>(teaser, "IsActive"));
            }
        }
    }
}
