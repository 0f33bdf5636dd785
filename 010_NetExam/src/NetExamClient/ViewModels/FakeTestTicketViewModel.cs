/*
 * Test ticket view model that carries only a display name, set from the constructor's topic name,
 * and a CanEdit flag; both are registered as Catel properties with a null default, and nothing
 * here sets CanEdit.
 */
using SharedNetExam.WCF;
using Dorleria.NetExam.TestGenerator;
using Catel.Data;

namespace Dorleria.NetExam.ViewModels
{
    public class FakeTestTicketViewModel : TestTicketViewModel
    {
        public FakeTestTicketViewModel(string topicName)
        {
            Name = topicName;
        }

        public static readonly PropertyData NameProperty = RegisterProperty("Name", typeof(string), null);

        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public static readonly PropertyData CanEditProperty = RegisterProperty("CanEdit", typeof(bool), null);

        public bool CanEdit
        {
            get { return GetValue<bool>(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }
    }
}
