namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Тип окна сообщения
    /// </summary>
    public enum MsgWindowType
    {
        /// <summary>
        /// Информационное
        /// </summary>
        Informaton,
        /// <summary>
        /// Вопрос с двумя кнопками "Да" и "Нет"
        /// </summary>
        Question,
        /// <summary>
        /// Информационное с отображением процесса выполнения
        /// </summary>
        Progress,
        Warning,
        OkCancel,
        Info = Informaton, Information = Informaton, OK = Informaton, Ok = Informaton, OkOnly = Informaton, MsgOk = Informaton,
        YesNo = Question, MsgYesNo = Question, MsgWarning = Warning, OKCancel = OkCancel, NoOk = OkCancel,
        Wait = Progress, Waiting = Progress, ProgressBar = Progress
    }
}
