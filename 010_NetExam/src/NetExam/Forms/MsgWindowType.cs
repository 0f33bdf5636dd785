namespace NetExam.Forms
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
        Progress
    }
}
