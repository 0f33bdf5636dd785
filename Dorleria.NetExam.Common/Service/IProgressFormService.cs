namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Окно ожидания поверх главного окна
    /// </summary>
    public interface IProgressFormService
    {
        void ShowProgress(string message);

        void CloseProgress();
    }
}
