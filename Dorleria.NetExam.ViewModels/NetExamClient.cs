namespace NetExamService
{
    /// <summary>A connected client PC.</summary>
    public class NetExamClient
    {
        public string ID { get; set; }
        public string UniquePCIndentifier { get; set; }
    }
}
