/*
 * Distinguishes gem portals from extra portals.
 */
namespace GemChase
{
    public enum PortalType
    {
        GemPortal,
        ExtraPortal
    }
}
