/*
 * Enumerates six fighter states, from attacking and hunting to retreating and evading.
 */
using Microsoft.Xna.Framework;

namespace GemChase
{
    public enum FighterState
    {
        fsAttacking,
        fsChangePosition,
        fsSearchNewAttackPosition,
        fsRetreating,
        fsHuntPlayer,
        fsEvading
    }    
}
