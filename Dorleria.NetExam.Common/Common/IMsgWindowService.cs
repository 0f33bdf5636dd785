namespace Dorleria.NetExam.Common
{
    /// <summary>
    /// Окно сообщения (реализация с окном — MsgWindowServiceImpl — в приложении WPF).
    /// Возвращает true для "Да"/"ОК", false для "Нет"/"Отмена".
    /// </summary>
    public interface IMsgWindowService
    {
        bool? Show(string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton);

        bool? Show(object owner, string msg, string title = "", MsgWindowType type = MsgWindowType.Informaton);

        /// <summary>Закрывает окно ожидания (MsgWindowType.Wait).</summary>
        void Close();
    }
}
