namespace NetExam.Controls.Lessons
{
    /// <summary>
    /// Тип используемой карточки испытаний
    /// </summary>
    public enum LessonControlType
    {
        /// <summary>
        ///карточка испытаний инспектора 
        /// </summary>
        Inspector,
        /// <summary>
        /// карточка испытаний инструктора
        /// </summary>
        Instructor
    }
}
