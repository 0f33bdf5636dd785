namespace DB.Data
{
    /// <summary>What a block of a test is made of.</summary>
    public enum EBlockType { Custom, Bonus, ShipType, ShipRegion, Type, Region, VesselType, SafetyArea }
}
