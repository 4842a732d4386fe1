using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GemChase
{
    /// <summary>
    /// Ein Shockeffekt, der beim Explodieren von Spielern entsteht.
    /// </summary>
    public class ShockEffekt
    {
        /// <summary>
        /// Gibt an, ob der ShockEffekt noch aktiv ist.
        /// </summary>
        internal bool IsActive;
        /// <summary>
        /// Der Alpha-Wert des Backbuffers.
        /// </summary>
        internal float AlphaFrame;
        /// <summary>
        /// Der grundlegende Radius des Shockeffektes
        /// </summary>
        internal float Size;
        /// <summary>
        /// Die Geschwindigkeit, mit der der Shockeffekt seine Lebensdauer ausschöpft.
        /// </summary>
        internal float Speed;
        /// <summary>
        /// Wo im Backbuffer der Effekt sein soll.
        /// </summary>
        internal Vector3 Center;
        /// <summary>
        /// Im Raum befindliche Position, wo der Effekt platziert wird.
        /// </summary>
        internal Vector3 SpacePosition;
        /// <summary>
        /// Referenz auf die Gameklasse.
        /// </summary>
        GemChaseGame game;

        /// <summary>
        /// Konstruktor des ShockEffekt
        /// </summary>
        /// <param name="game">Referenz zur Gameklasse.</param>
        /// <param name="position">Position im Raum, wo der Effekt herkommt.</param>
        /// <param name="size">Der entstehende Radius des Shockeffektes.</param>
        /// <param name="speed">Wie schnell die Lebensdauer aufgebraucht wird.</param>
        public ShockEffekt(GemChaseGame game, Vector3 position, float size, float speed)
        {
            Speed = speed;
            AlphaFrame = 0.0f;
            SpacePosition = position;
            IsActive = true;
            Size = size;
            this.game = game;
        }
        /// <summary>
        /// Updatemethode für den ShockEffekt.
        /// </summary>
        /// <param name="ms">Verstrichene Zeit seit letztem Aufruf.</param>
        public void Update(int ms)
        {
            // Center holds the projected screen position divided by the viewport size, so X and Y
            // run from 0 to 1, which suits texture coordinates.
            Center = game.GraphicsDevice.Viewport.Project(SpacePosition, game.cam.Projection, game.cam.View, Matrix.Identity);
            Center.X = Center.X / game.GraphicsDevice.Viewport.Width;
            Center.Y = Center.Y / game.GraphicsDevice.Viewport.Height;

            // Life runs from 0 to 1. With Speed 0.002 the effect lasts 500 ms. After that it is
            // reset and deactivated, so callers must check IsActive.
            AlphaFrame += Speed * ms;
            if (AlphaFrame > 1.0f)
            {
                AlphaFrame = 0.0f;
                IsActive = false;
            }
        }
    }
}
