/*
 * Holds a position, rotation angle and color for one arrow, as a plain value type with no
 * behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    public struct ArrowRecord
    {
        public Vector2 position;
        public float angle;
        public Color color;
    }
 }
