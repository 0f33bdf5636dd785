using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    ///     DefaultUserTicketProviderViewModel view model.
    /// </summary>
    public class DefaultUserTicketProviderViewModel : EditorUserTicketProviderViewModelBase
    {
        #region Constructors

        public DefaultUserTicketProviderViewModel(TestEditorControlModel testEditorControlModel)
            : base(testEditorControlModel)
        {

        }

        #endregion

        #region Properties
        public override string Title
        {
            get { return "DefaultUserTicketProviderViewModel view model."; }
        }
        #endregion
    }
}
