/*
 * View model prefilled with sample content: a fixed text, an empty QuestionContract, and the
 * question and answer captions from the localization service, with the Russian texts passed as
 * defaults.
 */
using Catel.MVVM;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Localization;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    public class FakeQuestionViewModel : ReportQuestionViewModel
    {
        public FakeQuestionViewModel(ILocalizationService localizationService)
        {
            Text = "Text";
            QuestionContract = new QuestionContract();
            QuestionDescriptor = new QuestionDescriptor {Name = localizationService.GetValueOrDefault("QuestionView.QuestionCaption", "Вопрос")};
            QuestionNumberOrAnswerString = localizationService.GetValueOrDefault("QuestionView.AnswerCaption", "Ответ");
        }
    }
}
