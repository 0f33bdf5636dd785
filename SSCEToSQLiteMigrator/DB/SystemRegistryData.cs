namespace SSCEToSQLiteMigrator.DB.Entities
{
    /// <summary>
    /// A row of the SystemRegistry table (versions of the database and its content).
    /// </summary>
    public class SystemRegistryData
    {
        public string KEY { get; set; }
        public string VALUE { get; set; }

        public override string ToString() => $"{KEY} = {VALUE}";
    }
}
