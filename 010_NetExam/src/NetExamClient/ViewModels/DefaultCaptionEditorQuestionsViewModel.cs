/*
 * Catel view model that hands the TestEditorControlModel unchanged to
 * CaptionEditorQuestionsViewModelBase and only supplies a fixed Title string; everything else is
 * inherited from that base class.
 */
using Catel.MVVM;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.TestGenerator;

namespace Dorleria.NetExam.ViewModels
{
    /// <summary>
    ///     DefaultCaptionEditorQuestionsViewModel view model.
    /// </summary>
    public class DefaultCaptionEditorQuestionsViewModel : CaptionEditorQuestionsViewModelBase
    {
        #region Constructors

        public DefaultCaptionEditorQuestionsViewModel(TestEditorControlModel testEditorControlModel)
        : base (testEditorControlModel)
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
