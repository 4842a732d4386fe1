/*
 * Enumerates six pickup kinds, including bomb, health, points, extra life and gem.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public enum PickupType
    {
        ptBomb,
        ptHealth,
        pt50Pts,
        pt100pts,
        ptXtrLife,
        ptGem
    }
}
