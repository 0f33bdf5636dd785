using Common.NetExam;
using Dorleria.NetExam.Infrastructure.Entities;
using System;

namespace NetExam.Controls
{
    #region LessonItemChangedEventArgs
    /// <summary>
    /// Уведомление об изменении.
    /// </summary>
    public class LessonItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// В <see cref="LessonItemChangedEventArgs"/>.
        /// </summary>
        /// <param name="item">Объект подтверждения</param>
        public LessonItemChangedEventArgs(ILessonItem item)
        {
            LessonItem = item;
        }

        /// <summary>
        /// Изменяемый объект.
        /// </summary>
        public ILessonItem LessonItem { get; private set; }
    }
    #endregion

    #region LessonSubItemChangedEventArgs
    /// <summary>
    /// Уведомление об изменении.
    /// </summary>
    public class LessonSubItemChangedEventArgs : EventArgs
    {
        /// <summary>
        /// В <see cref="LessonSubItemChangedEventArgs"/>.
        /// </summary>
        /// <param name="subItem">Объект подтверждения</param>
        public LessonSubItemChangedEventArgs(ILessonSubItem subItem)
        {
            LessonSubItem = subItem;
        }

        /// <summary>
        /// Изменяемый объект.
        /// </summary>
        public ILessonSubItem LessonSubItem { get; private set; }
    }
    #endregion
}
