using System;
using System.Collections.Generic;
using DB.Data;

namespace Dorleria.NetExam.TestGenerator
{
    /// <summary>
    /// TestingBlock - класс, описывающий блок тестирования.
    /// Содержит набор вопросов, а также параметры, описывающие этот набор.
    /// </summary>
    public class TestingBlock
    {
        /// <summary>
        /// Наименование блока
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Порядковый номер блока
        /// </summary>
        public int BlockNum { get; set; }

        /// <summary>
        /// Идентификатор подраздела БД, из которого был сгенерирован блок.
        /// </summary>
        public Guid SubsectionId { get; set; }

        /// <summary>
        /// Тип блока
        /// </summary>
        public EBlockType? BlockType { get; set; }

        /// <summary>
        /// Идентификатор темы БД, из которого был сгенерирован блок.
        /// </summary>
        public Guid? ThemeId { get; set; }

        /// <summary>
        /// Идентификатор билета из которого сгенерился блок.
        /// </summary>
        public Guid? UserTicketId { get; set; }

        /// <summary>
        /// Список вопросов блока
        /// </summary>
        public IList<QuestionDescriptor> QuestionList { get; set; }
    }
}
