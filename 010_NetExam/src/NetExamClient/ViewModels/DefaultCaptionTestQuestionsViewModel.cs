/*
 * Catel view model that passes the TestListControlModel straight to
 * CaptionTestQuestionsViewModelBase and overrides only Title with a fixed string, so every other
 * behaviour is inherited from that base class.
 */
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    ///     DefaultCaptionTestQuestionsViewModel view model.
    /// </summary>
    public class DefaultCaptionTestQuestionsViewModel : CaptionTestQuestionsViewModelBase
    {
        #region Constructors

        public DefaultCaptionTestQuestionsViewModel(TestListControlModel testListControlModel)
            : base(testListControlModel)
        {

        }

        #endregion

        #region Properties
        public override string Title
        {
            get { return "DefaultCaptionTestQuestionsViewModel view model."; }
        }
        #endregion
    }
}
