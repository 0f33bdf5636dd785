namespace Dorleria.NetExam.Service
{
    using Dorleria.NetExam.ViewModels;

    public interface IPreviewQuestionService
    {
        void Show(QuestionViewModel question);
    }
}
