using System;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public static class EffectBuilder
    {
        public static Effect Build(GraphicsDevice device, string source) { throw new NotImplementedException(); }
    }
}
