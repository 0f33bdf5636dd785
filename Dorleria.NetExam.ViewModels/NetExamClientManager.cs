using System.Collections.Generic;
using System.Linq;

namespace NetExamService
{
    /// <summary>The client PCs connected to the exam service.</summary>
    public static class NetExamClientManager
    {
        public static List<NetExamClient> Clients { get; } = new List<NetExamClient>();

        public static NetExamClient GetClient(string id) => Clients.FirstOrDefault(c => c.ID == id);
    }
}
