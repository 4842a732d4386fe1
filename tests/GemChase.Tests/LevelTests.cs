using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    public class LevelTests
    {
        /// <summary>How often the map of a level file holds the cell code.</summary>
        static int CountInMap(int level, MapTiles tile)
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", "level" + level + ".txt"));
            return lines.SkipWhile(l => l != "grid").Skip(1).Sum(l => l.Count(c => c == (char)tile));
        }

        [Fact]
        public void StartGameBuildsTheTrialLevelAndDrawsTheShip()
        {
            using (TestGame game = new TestGame())
            {
                game.GoToTitleMenu();
                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
                Assert.Equal(3, game.ActLevel);
                Assert.Equal(CountInMap(3, MapTiles.Portal1) + CountInMap(3, MapTiles.Portal2), game.ObjectManager.GameObjects.OfType<StationPortal>().Count());
                Assert.Equal(CountInMap(3, MapTiles.GemPortal) + CountInMap(3, MapTiles.ExtraPortal), game.ObjectManager.SpawnPortals.Count);
                Assert.Equal(CountInMap(3, MapTiles.Gate), game.ObjectManager.GameObjects.OfType<Gate>().Count());
                Assert.DoesNotContain(game.player, game.ObjectManager.GameObjects);
                Assert.True(game.StationStatus > 0);
                Assert.Equal(100, game.StationPercentStatus);

                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsGame, 10);
                Assert.True(game.GoTimer > 0);
                // The level's tutorial page pauses the game until A closes it.
                Assert.True(game.GameIsPaused);
                game.Press(Keys.Space);
                game.RunUntil(() => !game.GameIsPaused && game.GoTimer == 0, 10);

                game.RunFrames(5);
                Color[] pixels = new Color[1280 * 720];
                game.GraphicsDevice.GetBackBufferData(pixels);
                Vector3 ship = game.GraphicsDevice.Viewport.Project(game.player.Position, game.cam.Projection, game.cam.View, Matrix.Identity);
                int lit = 0;
                for (int y = (int)ship.Y - 10; y < ship.Y + 10; y++)
                    for (int x = (int)ship.X - 10; x < ship.X + 10; x++)
                        if (pixels[y * 1280 + x] != Color.Black)
                            lit++;
                Assert.True(lit > 50, "ship pixels: " + lit);
            }
        }
    }
}
