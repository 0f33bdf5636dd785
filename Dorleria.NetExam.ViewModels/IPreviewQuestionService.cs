using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Service
{
    /// <summary>Предпросмотр вопроса (реализация с окном — PreviewQuestionService — в приложении WPF).</summary>
    public interface IPreviewQuestionService
    {
        /// <summary>
        /// Shows a preview window for the given question view model.
        /// </summary>
        void Show(QuestionViewModel question);
    }
}
