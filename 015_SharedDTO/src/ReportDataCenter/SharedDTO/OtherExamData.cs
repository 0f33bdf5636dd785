/*
 * Describes a non-driving test of a chosen type: the question ids it posed, each answer given with
 * its time, and the overall result and rating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ReportsWebServer.SharedDTO
{
    /// <summary>
    /// Each member's Description gives a readable name; values are implicit 0 to 7 in declaration
    /// order, so inserting or reordering members changes the stored numbers.
    /// </summary>
    public enum EOtherExamDataType
    {
        [Description("Гостехнадзор")]
        Гостехнадзор,
        [Description("ДОПОГ")]
        ДОПОГ,
        [Description("Эксплуатация Подъемных Сооружений")]
        ЭксплуатацияПодъемныхСооружений,
        [Description("Охрана Труда")]
        ОхранаТруда,
        [Description("Пожарная Безопасность")]
        ПожарнаяБезопасность,
        [Description("Электробезопасность")]
        Электробезопасность,
        [Description("БДД")]
        БДД_НоваяМетодика,
        [Description("БДД Старая методика")]
        БДД_СтараяМетодика,
    }

    public class OtherExamAnswer
    {
        public Guid QuestionId { get; set; }

        public int AnswerNo { get; set; }

        public bool IsCorrect { get; set; }

        /// <summary>
        /// Time spent on the question, in whole seconds.
        /// </summary>
        public int SecondsPerQuestion { get; set; }
    }

    public class OtherExamData
    {
        public Guid Id { get; set; }

        public EOtherExamDataType ExamType { get; set; }

        public DateTime Date { get; set; }

        public Guid DriverId { get; set; }

        public Guid InstructorId { get; set; }

        /// <summary>
        /// Both lists start empty rather than null on a new instance.
        /// </summary>
        public List<Guid> QuestionIdList { get; set; } = new List<Guid>();

        public List<OtherExamAnswer> Answers { get; set; } = new List<OtherExamAnswer>();

        public string Result { get; set; }

        public int Rating { get; set; }
    }
}
