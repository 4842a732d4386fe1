/*
 * Enumerates fifteen kinds of station building blocks, including cylinders, platforms, rings,
 * gates, rotors and lifts.
 */
namespace GemChase
{
    public enum StationTileType
    {
        sttSimple,
        sttCylinder,
        sttLandingZone,
        sttSolarWings,
        sttPlatform7Width,
        sttTower2,
        sttBigRing,
        sttCylinderWithObjectInMiddle,
        sttRotatingObject,
        sttCapsule5Long,
        sttRotor3Long,
        sttCapsule7,
        sttGateWithBolt,
        sttGateBolt,
        sttLift
    }
}
