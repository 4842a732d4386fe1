/*
 * Checks what a level builds and what reaches the screen, by driving a TestGame through its own
 * frames. The helpers start a level the way the title screen does, read the 1280×720 back buffer,
 * and project world points to pixels with the game's camera. Changed counts the pixels that differ
 * between two frames in a ring around one screen point. Each pixel test takes two frames with one
 * thing changed. Everything else drawn has to stay the same between them, so the tests pause the
 * game or remove the moving backdrop first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    public class LevelTests
    {
        /// <summary>How often the map of a level file holds the cell code.</summary>
        static int CountInMap(int level, MapTiles tile)
        {
            // The map is only the lines after the one that reads exactly "grid", so the header
            // above it is never counted. A file without that line counts 0.
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", "level" + level + ".txt"));
            return lines.SkipWhile(l => l != "grid").Skip(1).Sum(l => l.Count(c => c == (char)tile));
        }

        /// <summary>
        /// Starts a level the way the title screen does and runs it past the countdown, until
        /// the "GO" has grown and faded (833 ms).
        /// </summary>
        static void PlayLevel(TestGame game, int level)
        {
            game.GoToTitleMenu();
            game.ActLevel = level;
            game.LoadGame();
            game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
            game.Press(Keys.Space);
            game.RunUntil(() => game.gameState == GameState.gsGame && game.GoTimer == 0, 10);
            game.RunFrames(60);
        }

        static Color[] Frame(TestGame game)
        {
            // The buffer size matches the 1280×720 back buffer. Pixel (x, y) is at index y * 1280
            // + x, which Changed and the tests index by.
            Color[] pixels = new Color[1280 * 720];
            game.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        static Vector3 OnScreen(TestGame game, Vector3 point)
        {
            // The world matrix is the identity because the point is already in world space. X and
            // Y of the result are pixel coordinates and Z is depth.
            return game.GraphicsDevice.Viewport.Project(point, game.cam.Projection, game.cam.View, Matrix.Identity);
        }

        /// <summary>
        /// How many pixels differ between two frames at a distance from..to of the centre,
        /// inside the screen part the HUD leaves free.
        /// </summary>
        static int Changed(Color[] a, Color[] b, Vector3 centre, float from, float to)
        {
            int count = 0;
            // Only rows 120–639 and columns 250–1029 are scanned, so a ring reaching past them
            // counts only its inside part. For example, from 0 to 10 is a disc of about 314
            // pixels, while 200 to 2000 covers everything in the area at least 200 pixels out.
            for (int y = 120; y < 640; y++)
                for (int x = 250; x < 1030; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(centre.X, centre.Y));
                    if (d >= from && d < to && a[y * 1280 + x] != b[y * 1280 + x])
                        count++;
                }
            return count;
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
                // Each count of built objects must equal the count of its codes in level3.txt, so
                // an edit to the map keeps the test right.
                Assert.Equal(CountInMap(3, MapTiles.Portal1) + CountInMap(3, MapTiles.Portal2), game.ObjectManager.GameObjects.OfType<StationPortal>().Count());
                Assert.Equal(CountInMap(3, MapTiles.GemPortal) + CountInMap(3, MapTiles.ExtraPortal), game.ObjectManager.SpawnPortals.Count);
                Assert.Equal(CountInMap(3, MapTiles.Gate), game.ObjectManager.GameObjects.OfType<Gate>().Count());
                Assert.DoesNotContain(game.player, game.ObjectManager.GameObjects);
                Assert.True(game.StationStatus > 0);
                Assert.Equal(100, game.StationPercentStatus);

                game.Press(Keys.Space);
                game.RunUntil(() => game.gameState == GameState.gsGame, 10);
                Assert.True(game.GoTimer > 0);
                // The level's tutorial page pauses the game until A closes it; the level shows
                // around it.
                Assert.True(game.GameIsPaused);
                game.RunFrames(2);
                Color[] page = Frame(game);
                // The band of rows 531–639 and columns 251–1029 holds about 85,000 pixels; more
                // than 10,000 of them not black shows something is drawn there.
                Assert.True(page.Where((c, i) => i / 1280 > 530 && i / 1280 < 640 && i % 1280 > 250 && i % 1280 < 1030 && c != Color.Black).Count() > 10000);
                game.Press(Keys.Space);
                game.RunUntil(() => !game.GameIsPaused, 10);
                // The countdown waited behind the page: its white "3" shows now at the centre.
                int white = Frame(game).Where((c, i) => Math.Abs(i % 1280 - 640) < 100 && Math.Abs(i / 1280 - 360) < 100 && c.R > 250 && c.G > 250 && c.B > 250).Count();
                Assert.True(white > 200, "white pixels: " + white);
                game.RunUntil(() => game.GoTimer == 0, 10);

                game.RunFrames(5);
                Color[] pixels = new Color[1280 * 720];
                game.GraphicsDevice.GetBackBufferData(pixels);
                Vector3 ship = game.GraphicsDevice.Viewport.Project(game.player.Position, game.cam.Projection, game.cam.View, Matrix.Identity);
                int lit = 0;
                // This scans a 20×20 box around the ship's projected point. More than 50 of its
                // 400 pixels lit means the ship is drawn where the camera puts it.
                for (int y = (int)ship.Y - 10; y < ship.Y + 10; y++)
                    for (int x = (int)ship.X - 10; x < ship.X + 10; x++)
                        if (pixels[y * 1280 + x] != Color.Black)
                            lit++;
                Assert.True(lit > 50, "ship pixels: " + lit);
            }
        }

        [Fact]
        public void ShipSmokeShowsAtItsPointForHalfASecond()
        {
            using (TestGame game = new TestGame())
            {
                PlayLevel(game, 8);
                // Without the turning backdrop (sky and planet), empty space up and left of the
                // ship, clear of it and of the gem arrows, stays the same from frame to frame.
                game.ObjectManager.GameObjects.RemoveAll(o => o is Universe || o is Planet);
                game.RunFrames(2);
                // The point is 2 units left of the ship and 1.5 up in world space, and spot is its
                // pixel position for Changed.
                Vector3 point = game.player.Position + new Vector3(-2, 1.5f, 0), spot = OnScreen(game, point);
                Color[] before = Frame(game);
                // TimeCountdown falls with game time, so clock minus its later value is how long
                // the smoke stayed, in seconds.
                float clock = game.TimeCountdown;
                game.ObjectManager.ShipSmokeParticles.AddParticle(point, Vector3.Zero);
                // More than 100 changed pixels in the 10-pixel disc (about 314 pixels) means the
                // smoke has appeared; none changed means it is gone again.
                game.RunUntil(() => Changed(before, Frame(game), spot, 0, 10) > 100, 5);
                game.RunUntil(() => Changed(before, Frame(game), spot, 0, 10) == 0, 5);
                Assert.True(clock - game.TimeCountdown > 0.4f, "smoke gone after " + (clock - game.TimeCountdown) + " s");
            }
        }

        [Fact]
        public void AReusedParticleTakesItsSizeAndSpinFromItsNewSpawn()
        {
            using (TestGame game = new TestGame())
            {
                game.RunOneFrame();
                // One slot of each kind, so each spawn reuses the slot of the one before.
                ParticleSystem particles = new ParticleSystem(game, 1, 1, 0);
                particles.LoadContent(game.Content);
                // Each Update call advances 16 ms of game time.
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                // Single throws unless exactly one particle is live, so every check also proves
                // that one slot is in use.
                BaseParticle Spawned() => particles.particles.Single();
                void Frames(int count) { for (int i = 0; i < count; i++) particles.Update(frame); }
                void Expire() { while (particles.particles.Count > 0) particles.Update(frame); }
                // Two frames must change neither the rotation nor the width, and the width must
                // equal the given value. Then the slot is freed for the next spawn.
                void Still(float width)
                {
                    float rotation = Spawned().Rotation;
                    Frames(2);
                    Assert.Equal(rotation, Spawned().Rotation);
                    Assert.Equal(width, Spawned().width);
                    Expire();
                }

                // A growing, spinning explosion grows its quad; a plain one in its slot doesn't
                // spin or grow.
                particles.AddAnimParticle(0, Vector3.Zero, 0, 0.01f, 0.001f, 10, 0, 2f);
                Frames(1);
                // A width past the scale of 2 after one frame means the quad grew.
                Assert.True(Spawned().width > 2f);
                Expire();
                particles.AddAnimParticle(0, Vector3.Zero, 10, 0, 2f);
                // The width stays at the bare scale 2, so nothing of the previous explosion's
                // growth carried over.
                Still(2f);

                // A growing, spinning particle starts at five times its scale and grows from
                // there; the next in its slot keeps no spin, and a colliding one no growth either.
                particles.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.Zero, true, 10, 0, 2f, false, 0.001f, 0, 1f, 0.01f, Color.White);
                Frames(1);
                // Five times the scale 2 is 10, so a width above 10 means it grew from that start.
                Assert.True(Spawned().width > 10f);
                Expire();
                particles.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.Zero, true, 10, 0, 2f, false, 0, 0, Color.White);
                Still(10f);
                // A growing particle fills the slot again, so the last spawn starts from grown,
                // spinning values.
                particles.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.Zero, true, 10, 0, 2f, false, 0.001f, 0, 1f, 0.01f, Color.White);
                Expire();
                particles.AddParticle(0, Vector3.Zero, Vector3.Zero, Vector3.Zero, true, 10, 0, 2f, false, 0, Color.White);
                Still(2f);
            }
        }

        [Fact]
        public void ThePlanetShowsThroughItsAtmosphere()
        {
            using (TestGame game = new TestGame())
            {
                PlayLevel(game, 8);
                // While paused, the planet and the rest of the scene hold still, so the two frames
                // differ only where the planet's colour reaches the screen.
                game.GameIsPaused = true;
                Planet planet = game.ObjectManager.GameObjects.OfType<Planet>().Single();
                // The colour map is a non-public instance field of GameObject, so it is swapped by
                // reflection.
                FieldInfo colorMap = typeof(GameObject).GetField("m_ColorMap", BindingFlags.Instance | BindingFlags.NonPublic);
                Color[] Drawn(Color color)
                {
                    // A 1×1 texture makes the whole planet surface a single colour.
                    Texture2D texture = new Texture2D(game.GraphicsDevice, 1, 1);
                    texture.SetData(new[] { color });
                    colorMap.SetValue(planet, texture);
                    game.RunFrames(2);
                    return Frame(game);
                }
                Color[] dark = Drawn(Color.Black), light = Drawn(Color.White);
                int changed = dark.Where((c, i) => c != light[i]).Count();
                // More than 1000 pixels changing between a black and a white surface shows the
                // planet is seen through its atmosphere.
                Assert.True(changed > 1000, "planet pixels: " + changed);
            }
        }

        [Fact]
        public void AShockAtTheShipDistortsOnlyAroundIt()
        {
            using (TestGame game = new TestGame())
            {
                PlayLevel(game, 8);
                game.StartShockEffect(game.player.Position, 0.4f, 0.002f);
                // The frames run until the shock's AlphaFrame is above 0, so the shock is visible
                // before the world is paused.
                game.RunUntil(() => game.shocks[0].AlphaFrame > 0, 5);
                // Paused, the world stands still and the shock keeps its size.
                game.GameIsPaused = true;
                game.RunFrames(2);
                Color[] with = Frame(game);
                // Clearing the list removes the shock, so the next frames show the same scene
                // without it.
                game.shocks.Clear();
                game.RunFrames(2);
                Color[] without = Frame(game);
                Vector3 ship = OnScreen(game, game.player.Position);
                // More than 200 pixels within 80 pixels of the ship must differ. From 200 pixels
                // outward, none may differ.
                Assert.True(Changed(with, without, ship, 0, 80) > 200, "pixels moved near the ship: " + Changed(with, without, ship, 0, 80));
                Assert.Equal(0, Changed(with, without, ship, 200, 2000));
            }
        }
    }
}
