namespace NetExam.DB
{
    /// <summary>
    /// Типы пользователей
    /// </summary>
    public enum UserTypesEnum
    {
        /// <summary>
        /// Администратор
        /// </summary>
        Admin = -1,
        /// <summary>
        /// Инструктор
        /// </summary>
        Instructor = 0,
        /// <summary>
        /// Инспектор
        /// </summary>
        Inspector = 1,
    }
}
