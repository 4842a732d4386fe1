using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GemChase.Tests
{
    /// <summary>
    /// The game as the program runs it, with the keyboard read from the test's own key list.
    /// </summary>
    class TestGame : GemChaseGame
    {
        public readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();

        public TestGame(bool trial = true)
        {
            Guide.IsTrialMode = trial;
            // Disposing the previous test's game shut the sound system down and left it marked as
            // started, so it is marked as not started and started again.
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
            SoundEffect.Initialize();
            HighscoreFile = Path.Combine(Path.GetTempPath(), "gemchase-test-" + Guid.NewGuid() + ".xml");
        }

        protected override KeyboardState ReadKeyboard()
        {
            return new KeyboardState(new List<Keys>(HeldKeys).ToArray());
        }

        protected override GamePadState ReadGamePad(PlayerIndex index)
        {
            return GamePadState.Default;
        }

        /// <summary>
        /// A meteor shower starts at random; the tests keep it from starting, so that no stray
        /// meteor hits the ship or the objects under test.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            MeteorTimer = 0;
        }

        /// <summary>Runs frames until the condition holds; fails after the given seconds.</summary>
        public void RunUntil(Func<bool> condition, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                RunOneFrame();
                if (condition())
                    return;
            } while (watch.Elapsed.TotalSeconds < seconds);
            Assert.Fail("condition not reached in " + seconds + " s (state " + gameState + ")");
        }

        public void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
                RunOneFrame();
        }

        /// <summary>Presses and releases a key, a frame each.</summary>
        public void Press(Keys key, int framesAfter = 2)
        {
            HeldKeys.Add(key);
            RunOneFrame();
            HeldKeys.Remove(key);
            RunFrames(framesAfter);
        }

        /// <summary>From the start through the logos to the title menu, Start pressed.</summary>
        public void GoToTitleMenu()
        {
            RunUntil(() => gameState == GameState.gsMenuWaitForStartButton, 30);
            Press(Keys.Enter);
            Assert.Equal(GameState.gsMenu, gameState);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (File.Exists(HighscoreFile))
                File.Delete(HighscoreFile);
        }
    }
}
