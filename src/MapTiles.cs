namespace GemChase
{
    /// <summary>
    /// Cell codes of a level map (Content/Levels/*.txt): each map character is one of these.
    /// The station pieces follow StationTileType; the rest are the level's other objects.
    /// </summary>
    public enum MapTiles : byte
    {
        Empty = (byte)'.',
        Simple = (byte)'#',
        Cylinder = (byte)'C',
        LandingZone = (byte)'L',
        SolarWings = (byte)'W',
        Platform7Width = (byte)'P',
        Tower2 = (byte)'T',
        BigRing = (byte)'O',
        CylinderWithObjectInMiddle = (byte)'Q',
        RotatingObject = (byte)'X',
        Capsule5Long = (byte)'K',
        Rotor3Long = (byte)'R',
        Capsule7 = (byte)'7',
        GateWithBolt = (byte)'B',
        GateBolt = (byte)'b',
        Lift = (byte)'U',
        Portal1 = (byte)'^',
        Portal2 = (byte)'v',
        FuelPlatform = (byte)'F',
        Turret = (byte)'t',
        Trigger = (byte)'r',
        Gate = (byte)'g',
        GemPortal = (byte)'*',
        ExtraPortal = (byte)'+',
        Mine = (byte)'m',
        Mothership = (byte)'M',
        Magnet = (byte)'o',
        PlayerStart = (byte)'@'
    }
}
