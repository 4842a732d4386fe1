using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    public class ProgressionTests
    {
        /// <summary>
        /// Loads a level as the title menu does and plays it up to "GO"; the setup runs once the
        /// level is built, before the player starts it.
        /// </summary>
        static void StartLevel(TestGame game, int level, System.Action setup = null)
        {
            game.ActLevel = level;
            game.LoadGame();
            game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
            setup?.Invoke();
            game.Press(Keys.Space);
            game.RunUntil(() => game.gameState == GameState.gsGame, 10);
            if (game.instructionsScreen != null)
                game.Press(Keys.Space);
            game.RunUntil(() => !game.GameIsPaused && game.GoTimer == 0, 10);
        }

        /// <summary>Flies to the first gem the condition picks and beams it up.</summary>
        static void BeamUpGem(TestGame game, System.Func<Gem, bool> which)
        {
            Gem gem = null;
            game.RunUntil(() => (gem = game.ObjectManager.GameObjects.OfType<Gem>().FirstOrDefault(g => g.IsActive && which(g))) != null, 30);
            game.player.Position = gem.Position + Vector3.Up;
            game.HeldKeys.Add(Keys.Space);
            game.RunUntil(() => !gem.IsActive, 30);
            game.HeldKeys.Remove(Keys.Space);
        }

        /// <summary>All quotas met but one gem.</summary>
        static void AllButOneGem(TestGame game)
        {
            game.CollectedGems = (int[])game.NeededGems.Clone();
            game.CollectedGems[System.Array.FindIndex(game.NeededGems, n => n > 0)]--;
        }

        /// <summary>Waits out the review's tally and closes it with A.</summary>
        static void FinishReview(TestGame game)
        {
            game.RunUntil(() => TestGame.Field<bool>(game.levelReviewScreen, "ShowAButton"), 40);
            game.Press(Keys.Space);
        }

        [Fact]
        public void MeetingTheQuotaReviewsTheLevelAndLoadsTheNextWithTheScore()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                StartLevel(game, 1, () => AllButOneGem(game));
                BeamUpGem(game, g => true);
                Assert.True(game.LevelCompleteTimer > 0);
                game.RunUntil(() => game.gameState == GameState.gsLevelReview, 10);
                Assert.True(game.levelReviewScreen.IsActive);

                // A is only taken once the tally is done.
                Player first = game.player;
                int before = first.Score;
                game.Press(Keys.Space, 60);
                Assert.Equal(GameState.gsLevelReview, game.gameState);
                FinishReview(game);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(2, game.ActLevel);
                Assert.NotSame(first, game.player);
                Assert.True(first.Score > before);
                Assert.Equal(first.Score, game.player.Score);
            }
        }

        [Fact]
        public void ABonusLevelEndsWhenItsClockRunsOut()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                StartLevel(game, 10);
                Assert.True(game.bBonusLevel);
                game.TimeCountdown = 2;
                game.RunUntil(() => game.gameState == GameState.gsLevelReview, 10);
                // No gem was taken, and the review still lets the player go on.
                FinishReview(game);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(11, game.ActLevel);
            }
        }

        [Fact]
        public void TheMasterGemCompletesALevelFrom21()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                // The master gem comes once less than 410 s are left.
                StartLevel(game, 21, () => game.TimeCountdown = 400);
                BeamUpGem(game, g => TestGame.Field<bool>(g, "isMasterGem"));
                Assert.True(game.CollectedGems.Sum() < game.NeededGems.Sum());
                game.RunUntil(() => game.gameState == GameState.gsLevelReview, 10);
            }
        }

        [Fact]
        public void TheLastLevelLeadsToTheOutroAndBackToTheMenu()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                StartLevel(game, 22, () => AllButOneGem(game));
                BeamUpGem(game, g => true);
                game.RunUntil(() => game.gameState == GameState.gsLevelReview, 10);
                FinishReview(game);
                game.RunUntil(() => game.gameState == GameState.gsOutro, 10);
                game.RunFrames(30);
                game.Press(Keys.Space);
                // The music fades out from the player's music volume.
                float fade = 1 - TestGame.Field<float>(game.outroScreen, "FadeAlpha") / 255;
                Assert.Equal(game.MusicVolume * fade, Microsoft.Xna.Framework.Media.MediaPlayer.Volume, 3);
                game.RunUntil(() => game.gameState == GameState.gsMenu, 10);
                // The table is empty, so the score goes into it.
                Assert.True(game.titlescreen.enternamescreen.IsActive);
                Assert.Equal(22, game.ActScore.Level);
            }
        }

        /// <summary>The full version plays the intro first, which A skips.</summary>
        static void FullVersionTitleMenu(TestGame game)
        {
            game.RunUntil(() => game.gameState == GameState.gsIntro, 30);
            game.RunFrames(5);
            game.Press(Keys.Space);
            game.GoToTitleMenu();
        }

        [Fact]
        public void PauseStopsTheWorldUntilResumeAndExitGameGoesToTheMenu()
        {
            using (TestGame game = new TestGame(trial: false))
            {
                FullVersionTitleMenu(game);
                StartLevel(game, 8);
                game.Press(Keys.Enter);
                Assert.True(game.pauseScreen.IsActive);
                float clock = game.TimeCountdown;
                game.RunFrames(90);
                Assert.Equal(clock, game.TimeCountdown);

                // Resume is the first entry.
                game.Press(Keys.Space);
                game.RunUntil(() => !game.pauseScreen.IsActive && game.TimeCountdown < clock - 1, 10);

                // Entries: Resume, Help, Exit Game.
                game.Press(Keys.Enter);
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Space);
                Assert.Equal(GameState.gsMenu, game.gameState);
                Assert.True(game.StartPressed);
                // The menu works, and Start Game begins a new game at the first level.
                game.RunFrames(60);
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(1, game.ActLevel);
            }
        }

        [Fact]
        public void LosingTheLastLifeGoesToTheNameEntryOnlyForAHighScore()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                // Ten better scores: this one doesn't make the table.
                game.Highscores = Enumerable.Range(1, 10).Select(i => new HighscoreEntry { Name = "best", Score = 100000 * i, Level = 22 }).ToList();
                game.SaveHighscoresToDisc();
                StartLevel(game, 8);
                game.player.Score = 5000;
                LoseLastLife(game);
                Assert.False(game.titlescreen.enternamescreen.IsActive);

                // With an empty table it does; the new game starts without the old score.
                System.IO.File.Delete(game.HighscoreFile);
                game.RunFrames(60);
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(0, game.player.Score);
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsGame, 10);
                game.Press(Keys.Space);
                game.RunUntil(() => !game.GameIsPaused && game.GoTimer == 0, 10);
                LoseLastLife(game);
                game.RunFrames(60);
                Assert.True(game.titlescreen.enternamescreen.IsActive);
            }
        }

        /// <summary>The last life runs out with the clock.</summary>
        static void LoseLastLife(TestGame game)
        {
            game.player.Lives = 0;
            game.TimeCountdown = 1.5f;
            game.RunUntil(() => game.gameState == GameState.gsMenu, 10);
            Assert.True(game.StartPressed);
        }

        [Fact]
        public void AListedCodeStartsItsLevelAndAnUnlistedOneIsRefused()
        {
            using (TestGame game = new TestGame(trial: false))
            {
                FullVersionTitleMenu(game);
                // Full version entries: Start Game, Options, Enter Code, ...
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Space, 60);
                object codescreen = TestGame.Field<object>(game.titlescreen, "codescreen");
                TypeCode(game, "aaaaa");
                Assert.True(TestGame.Field<bool>(codescreen, "IsActive"));
                Assert.Equal(1, game.ActLevel);

                TypeCode(game, "cargo");
                game.RunUntil(() => !TestGame.Field<bool>(codescreen, "IsActive"), 5);
                game.Press(Keys.Up);
                game.Press(Keys.Up);
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(8, game.ActLevel);
            }
        }

        /// <summary>
        /// Each letter is picked from "a" with Up (forwards) or Down (backwards from "z"), then
        /// confirmed with A.
        /// </summary>
        static void TypeCode(TestGame game, string code)
        {
            foreach (char c in code)
            {
                int steps = c - 'a';
                Keys key = steps <= 13 ? Keys.Up : Keys.Down;
                for (int i = 0; i < (steps <= 13 ? steps : 26 - steps); i++)
                    game.Press(key, 4);
                game.Press(Keys.Space, 4);
            }
        }
    }
}
