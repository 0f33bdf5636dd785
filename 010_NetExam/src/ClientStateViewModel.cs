/*
 * Holds the displayed state of one exam client: whether it can be reached, its testing status, its
 * name and whether it may be switched off. Each value lives in Catel's property bag through a
 * static PropertyData registration, so setting a property raises change notification for bound
 * views.
 */
using Catel.Data;
using Catel.MVVM;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    public class ClientStateViewModel : ViewModelBase
    {
        public override string Title
        {
            get { return "ClientState view model."; }
        }

        public static readonly PropertyData ClientIsAccessibleProperty = RegisterProperty("ClientIsAccessible", typeof (bool));
        public bool ClientIsAccessible
        {
            get { return GetValue<bool>(ClientIsAccessibleProperty); }
            set { SetValue(ClientIsAccessibleProperty, value); }
        }


        public static readonly PropertyData ClientStatusProperty = RegisterProperty("ClientStatus", typeof (ClientTestingStatus));
        /// <summary>
        /// Registered with ClientTestingStatus from SharedNetExam.WCF, the same type this property
        /// reads and writes through GetValue and SetValue.
        /// </summary>
        public SharedNetExam.WCF.ClientTestingStatus ClientStatus
        {
            get { return GetValue<SharedNetExam.WCF.ClientTestingStatus>(ClientStatusProperty); }
            set { SetValue(ClientStatusProperty, value); }
        }

        public static readonly PropertyData NameProperty = RegisterProperty("Name", typeof (string));
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly PropertyData AllowSwitchOffProperty = RegisterProperty("AllowSwitchOff", typeof (bool));
        public bool AllowSwitchOff
        {
            get { return GetValue<bool>(AllowSwitchOffProperty); }
            set { SetValue(AllowSwitchOffProperty, value); }
        }
    }
}
