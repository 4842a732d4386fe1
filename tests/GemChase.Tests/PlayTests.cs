using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    /// <summary>
    /// Playing a level: the ship steered, shooting and beaming by held keys, and what the level's
    /// objects, timers and HUD do in the game's own frames.
    /// </summary>
    public class PlayTests
    {
        /// <summary>Starts a level as the title menu does, and plays it past its countdown.</summary>
        static TestGame StartLevel(int level)
        {
            TestGame game = new TestGame();
            game.GoToTitleMenu();
            game.ActLevel = level;
            game.LoadGame();
            Play(game);
            return game;
        }

        /// <summary>From the loading screen's A to play: the tutorial page closed, the countdown over.</summary>
        static void Play(TestGame game)
        {
            game.RunUntil(() => game.gameState == GameState.gsLoading && game.loadingScreen.ShowPressA, 30);
            game.Press(Keys.Space);
            game.RunUntil(() => game.gameState == GameState.gsGame, 10);
            if (game.GameIsPaused)
                game.Press(Keys.Space);
            game.RunUntil(() => !game.GameIsPaused && game.GoTimer == 0, 10);
        }

        static void Hold(TestGame game, Keys key, System.Func<bool> until, double seconds = 20)
        {
            game.HeldKeys.Add(key);
            game.RunUntil(until, seconds);
            game.HeldKeys.Remove(key);
        }

        static List<Mine> Mines(TestGame game)
        {
            return game.ObjectManager.GameObjects.OfType<Mine>().ToList();
        }

        [Fact]
        public void SteeringMovesTheShipAndUsesFuelButNotInABonusLevel()
        {
            using (TestGame game = StartLevel(9))
            {
                Vector3 start = game.player.Position;
                Hold(game, Keys.D, () => game.player.Position.X > start.X + 1, 10);
                Assert.True(game.player.Fuel < 100);

                // The level review's A goes on to the next level, the bonus level.
                game.NextLevel();
                Play(game);
                Assert.True(game.bBonusLevel);
                // Far enough that the ship's smoke goes round its ring of particles.
                start = game.player.Position;
                Hold(game, Keys.W, () => game.player.Position.Y > start.Y + 50, 60);
                Assert.Equal(100, game.player.Fuel);
            }
        }

        [Fact]
        public void ShootingAtAMineDestroysIt()
        {
            using (TestGame game = StartLevel(12))
            {
                Mine mine = Mines(game).First(m => m.Position == new Vector3(10, -2, 0));
                game.player.Position = mine.Position + Vector3.Left * 4;
                int score = game.player.Score;
                Hold(game, Keys.Right, () => !mine.IsAlive, 30);
                Assert.DoesNotContain(mine, game.ObjectManager.GameObjects);
                game.RunUntil(() => game.player.Score == score + 15, 10);
            }
        }

        [Fact]
        public void TheBeamTakesAGemWhichCountsOnTheHud()
        {
            using (TestGame game = StartLevel(12))
            {
                Vector3 portal = new Vector3(29, -9, 0);
                game.RunUntil(() => game.ObjectManager.GameObjects.OfType<Gem>().Any(g => Vector3.Distance(g.Position, portal) < 1), 20);
                game.player.Position = portal + Vector3.Left * 3;
                int score = game.player.Score;

                SoundEffectInstance speech = TestGame.Field<SoundEffectInstance>(game.player, "speech");
                game.HeldKeys.Add(Keys.Space);
                game.RunUntil(() => TestGame.Field<SoundEffectInstance>(game.player, "zapsound").State == SoundState.Playing, 10);
                game.RunUntil(() => game.CollectedGems.Sum() == 1, 20);
                game.HeldKeys.Remove(Keys.Space);
                // A line of speech for the gem; the last line of speech has its talk pause too.
                Assert.NotSame(speech, TestGame.Field<SoundEffectInstance>(game.player, "speech"));
                game.player.PlaySpeech(55, 1, true);

                int type = System.Array.IndexOf(game.CollectedGems, 1) + 1;
                Assert.Equal("1/" + game.NeededGems[type - 1], TestGame.Field<string>(game.GameGUI, "GemText" + type));
                // The score tokens fly to the scoreboard, which then shows the new score.
                game.RunUntil(() => game.player.Score > score, 20);
                game.RunOneFrame();
                Assert.Equal(game.player.Score.ToString(), TestGame.Field<string>(game.GameGUI, "Score"));
            }
        }

        [Fact]
        public void EachPickupDoesWhatItIs()
        {
            using (TestGame game = StartLevel(12))
            {
                SpawnPortal portal = game.ObjectManager.SpawnPortals.Cast<SpawnPortal>().Single(p => p.portalType == PortalType.ExtraPortal);
                Pickup pickup = (Pickup)portal.SpawnObject;
                Player player = game.player;

                // The portal brings its pickup out now, of the kind under test, and the ship
                // flies onto it.
                void Take(PickupType kind)
                {
                    portal.Spawn();
                    pickup.Reset(kind);
                    player.Position = pickup.Position + Vector3.Left * 0.3f;
                    game.RunUntil(() => !game.ObjectManager.GameObjects.Contains(pickup), 10);
                    // Off the portal, where the next pickup shows up on its own.
                    player.Position = pickup.Position + Vector3.Left * 3;
                }

                int score = player.Score;
                Take(PickupType.pt50Pts);
                game.RunUntil(() => player.Score == score + 50, 10);
                Take(PickupType.pt100pts);
                game.RunUntil(() => player.Score == score + 150, 10);

                player.DrainLife(40);
                game.RunUntil(() => player.Health < 60.5f, 10);
                Take(PickupType.ptHealth);
                game.RunUntil(() => player.Health > 84.5f, 10);
                game.RunFrames(30);
                Assert.InRange(player.Health, 84.5f, 85.5f);

                Take(PickupType.ptXtrLife);
                Assert.Equal(4, player.Lives);

                // The bomb destroys the mines within 15 units of it and no others.
                List<Mine> near = Mines(game).Where(m => Vector3.Distance(m.Position, pickup.Position) < 14).ToList();
                List<Mine> far = Mines(game).Where(m => Vector3.Distance(m.Position, pickup.Position) > 16).ToList();
                Assert.NotEmpty(near);
                Assert.NotEmpty(far);
                Take(PickupType.ptBomb);
                game.RunFrames(2);
                Assert.All(near, m => Assert.False(m.IsAlive));
                Assert.All(far, m => Assert.True(m.IsAlive));
            }
        }

        [Fact]
        public void ATriggerWakesItsTurretWhichShootsAtFighters()
        {
            using (TestGame game = StartLevel(6))
            {
                StationTurret turret = game.ObjectManager.GameObjects.OfType<StationTurret>().First(t => t.TriggerID == 1);
                Trigger trigger = game.ObjectManager.GameObjects.OfType<Trigger>().First(t => t.Position == new Vector3(35, -25, 0));
                Assert.False(TestGame.Field<bool>(turret, "IsActive"));
                // The trigger's box has followed its handle from the start angle to 0.
                float handle = TestGame.Field<float>(trigger, "ZRotation") + TestGame.Field<float>(trigger, "TriggerRotation");
                Vector3 box = (trigger.TriggerRect.Min + trigger.TriggerRect.Max) / 2;
                Assert.Equal(trigger.Position.X + (float)System.Math.Cos(handle) * 0.9f, box.X, 2);
                Assert.Equal(trigger.Position.Y + (float)System.Math.Sin(handle) * 0.9f, box.Y, 2);

                // The ship drops onto the trigger's handle.
                game.player.Position = new Vector3((trigger.TriggerRect.Min.X + trigger.TriggerRect.Max.X) / 2, -22, 0);
                Hold(game, Keys.S, () => TestGame.Field<bool>(turret, "IsActive"), 10);

                // A fighter comes in to hang above the turret's cannon.
                Vector3 cannon = TestGame.Field<Vector3>(turret, "CannonPosition");
                Mothership mothership = game.ObjectManager.GameObjects.OfType<Mothership>().Single();
                game.ObjectManager.CreateFighter(mothership, cannon + new Vector3(-50, -42, -50), new Vector3(30, 10, 0), 0, 40);
                game.RunUntil(() => TestGame.Field<List<Lasershot>>(turret, "shots").Count > 0, 20);

                // A turret mounted a quarter turn clockwise aims at a fighter down and right of its
                // cannon too, and fires.
                StationTurret turned = game.ObjectManager.GameObjects.OfType<StationTurret>().Single(t => TestGame.Field<float>(t, "ZRotation") == -MathHelper.PiOver2);
                turned.Activate();
                cannon = TestGame.Field<Vector3>(turned, "CannonPosition");
                Fighter low = (Fighter)game.ObjectManager.CreateFighter(mothership, cannon + new Vector3(-40, -60, -50), new Vector3(30, 10, 0), 0, 40);
                List<Lasershot> shots = TestGame.Field<List<Lasershot>>(turned, "shots");
                int before = 0;
                // A new shot while no other fighter is in its range.
                game.RunUntil(() =>
                {
                    bool fired = shots.Count > before;
                    before = shots.Count;
                    return fired && low.Position.X > cannon.X && low.Position.Y < cannon.Y
                        && game.ObjectManager.GameObjects.OfType<Fighter>().Where(f => Vector3.Distance(f.Position, cannon) < 20).SequenceEqual(new[] { low });
                }, 20);
            }
        }

        [Fact]
        public void OutOfFuelTheShipSelfDestructsUnlessItRefuels()
        {
            using (TestGame game = StartLevel(12))
            {
                Player player = game.player;
                // Above the fuel pad, the last fuel goes on steering down; the ship drifts on
                // onto the pad.
                player.Fuel = 0.3f;
                Hold(game, Keys.S, () => player.Fuel == 0, 10);
                game.RunOneFrame();
                Assert.True(game.SelfDestructionTimer > 0);
                game.RunUntil(() => player.Fuel > 0, 10);
                game.RunOneFrame();
                Assert.Equal(0, game.SelfDestructionTimer);

                // Away from the pad it is destroyed when the countdown runs out.
                player.Position = new Vector3(12, -4, 0);
                player.Velocity = Vector3.Zero;
                player.Fuel = 0;
                game.RunUntil(() => !player.IsAlive, 30);
                Assert.Equal(0, game.SelfDestructionTimer);
                game.RunUntil(() => player.IsAlive, 10);
                Assert.Equal(2, player.Lives);

                // A ship lost otherwise during the countdown comes back without it.
                player.Fuel = 0;
                game.RunFrames(30);
                Assert.True(game.SelfDestructionTimer > 0);
                player.DrainLife(200);
                game.RunUntil(() => player.IsAlive, 10);
                game.RunOneFrame();
                Assert.Equal(0, game.SelfDestructionTimer);
            }
        }

        [Fact]
        public void AtZeroTheClockCostsTheShipOnce()
        {
            using (TestGame game = StartLevel(9))
            {
                Player player = game.player;
                game.TimeCountdown = 2.5f;
                // In a normal level the time-out costs the ship, when the clock shows 0; the
                // clock then stops at 0.
                game.RunUntil(() => !player.IsAlive, 10);
                Assert.Equal(0, (int)game.TimeCountdown);
                game.RunUntil(() => game.TimeCountdown <= 0 || player.IsAlive, 10);
                Assert.Equal(0, game.TimeCountdown);
                game.RunUntil(() => player.IsAlive, 10);
                // The new ship gets some time back.
                Assert.Equal(2, player.Lives);
                Assert.Equal(25, game.TimeCountdown, 0);
            }
        }

        [Fact]
        public void AFighterOnThePlaneBouncesOffTheStation()
        {
            using (TestGame game = StartLevel(6))
            {
                // The station's leftmost box, with open space to its left.
                BoundingBox wall = game.ObjectManager.GameObjects.OfType<SimpleStationTile>().SelectMany(t => t.CollisionRects).OrderBy(b => b.Min.X).First();
                float y = (wall.Min.Y + wall.Max.Y) / 2;
                Mothership mothership = game.ObjectManager.GameObjects.OfType<Mothership>().Single();
                Fighter fighter = (Fighter)game.ObjectManager.CreateFighter(mothership, new Vector3(wall.Min.X - 3, y, 0), Vector3.Zero, 0, 40);
                // Its way leads through the wall.
                List<Vector3> waypoints = TestGame.Field<List<Vector3>>(fighter, "Waypoints");
                waypoints.Clear();
                waypoints.Add(new Vector3(wall.Max.X + 10, y, 0));
                for (int i = 0; i < 60; i++)
                {
                    game.RunOneFrame();
                    Assert.True(fighter.Position.X < wall.Min.X, "fighter at " + fighter.Position + ", wall from x " + wall.Min.X);
                }
            }
        }

        [Fact]
        public void ArrowsPointFromTheShipToFarGems()
        {
            using (TestGame game = StartLevel(12))
            {
                game.RunUntil(() => game.ObjectManager.SpawnPortals.Cast<SpawnPortal>().Count(p => p.portalType == PortalType.GemPortal && !p.CanSpawn) >= 2, 20);
                game.player.Position = new Vector3(5, -55, 0);
                game.player.Velocity = Vector3.Zero;
                game.RunFrames(60);
                Vector3 ship = game.player.Position;
                List<ArrowRecord> arrows = TestGame.Field<List<ArrowRecord>>(game.GameGUI, "Arrows");
                Assert.True(arrows.Count >= 2);
                // Each sits 4 units from the ship in the plane of play, towards its gem.
                foreach (ArrowRecord arrow in arrows)
                {
                    Vector3 expected = game.GraphicsDevice.Viewport.Project(ship + new Vector3((float)System.Math.Cos(arrow.angle) * 4, -(float)System.Math.Sin(arrow.angle) * 4, -ship.Z), game.cam.Projection, game.cam.View, Matrix.Identity);
                    Assert.True(Vector2.Distance(arrow.position, new Vector2(expected.X, expected.Y)) < 2, "arrow at " + arrow.position + ", expected " + expected);
                }
            }
        }

        [Fact]
        public void ShootingTheStationLowersItsStatus()
        {
            using (TestGame game = StartLevel(12))
            {
                float status = game.StationStatus;
                // The fuel pad is below the start.
                Hold(game, Keys.Down, () => game.StationPercentStatus < 100, 10);
                Assert.True(game.StationStatus < status);
                Assert.Equal((int)(game.StationStatus * 100 / status), game.StationPercentStatus);
            }
        }
    }
}
