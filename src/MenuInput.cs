/*
 * Enumerates the directional and button inputs a menu can receive.
 */
namespace GemChase
{
    enum MenuInput
    {
        miUp,
        miDown,
        miLeft,
        miRight,
        miA,
        miY,
        miB,
        miBack,
        miStart
    }
}
