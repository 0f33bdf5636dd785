namespace Dorleria.NetExam.Common
{
    /// <summary>Окно хода долгой операции (реализация с окном — ProgressFormService — в приложении WPF).</summary>
    public interface IProgressFormService
    {
    }
}
