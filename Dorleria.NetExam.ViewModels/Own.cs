// Own code (missing in the first commit): the login dialog service's interface, the NotNull annotation
// TestControlModel carries, and the exam service's client list as far as the models built here read it.
using System;
using System.Collections.Generic;
using System.Linq;
using Catel.Services;

namespace Dorleria.NetExam.Service
{
    public interface ILoginService
    {
        /// <summary>Shows the login window; true when a user logged in.</summary>
        bool? ShowDialog(EventHandler<UICompletedEventArgs> completedProc = null);
    }
}

namespace Dorleria.NetExam.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }
}

namespace NetExamService
{
    /// <summary>A connected client PC.</summary>
    public class NetExamClient
    {
        public string ID { get; set; }
        public string UniquePCIndentifier { get; set; }
    }

    /// <summary>The client PCs connected to the exam service.</summary>
    public static class NetExamClientManager
    {
        public static List<NetExamClient> Clients { get; } = new List<NetExamClient>();

        public static NetExamClient GetClient(string id) => Clients.FirstOrDefault(c => c.ID == id);
    }
}
