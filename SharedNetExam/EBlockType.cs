namespace DB.Data
{
    /// <summary>What a GIMS test block was made from: a ship type or a navigation area section, bonus questions, a user test.</summary>
    public enum EBlockType { ShipType, ShipRegion, Bonus, Custom }
}
