/*
 * Catel model for one connected client. It stores the client id and, while it is being
 * constructed, copies that client's UniquePCIndentifier from NetExamClientManager when a client
 * with that id is found.
 */
namespace Dorleria.NetExam.Models
{
    using Catel.Data;
    using Toolkit.Extensions;

    using NetExamService;

    public class ClientModel : ModelBase
    {
        public ClientModel(string clientId)
        {
            ID = clientId;
            // If GetClient returns null, the identifier is never assigned and the model holds only
            // the id. The value is read once here and is not refreshed afterwards.
            var client = NetExamClientManager.GetClient(clientId);
            if (client != null)
            {
                UniquePCIndentifier = client.Return(x => x.UniquePCIndentifier, null);
            }
        }

        public static readonly PropertyData IDProperty = RegisterProperty("ID", typeof(string));

        public string ID
        {
            get { return GetValue<string>(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public static readonly PropertyData UniquePCIndentifierProperty = RegisterProperty("UniquePCIndentifier", typeof(string));

        public string UniquePCIndentifier
        {
            get { return GetValue<string>(UniquePCIndentifierProperty); }
            set { SetValue(UniquePCIndentifierProperty, value); }
        }
    }
}
