using System;

namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public enum ETestingKind
    {
        ByTechniques,
        ByTopics,
        InternalExam,
        CustomExams
    }

    public enum ETestingMethod
    {
        /// <summary>
        /// Применяем куцую методику тестирования.
        /// Ранее - под названием "Вторая методика"
        /// </summary>
        NewTechnique,


        /// <summary>
        /// Применяем старую методику тестирования
        /// Ранее - "Первая методика"
        /// </summary>
        OldTechnique
    }



    public class ExamData
    {
        public Guid Id { get; set; }

        public ETestingMethod TestingMethod { get; set; }

        public ETestingKind TestingKind { get; set; }

        public DateTime TestingBeginTime { get; set; }

        public DateTime TestingEndTime { get; set; }

        public Guid TrainerId { get; set; }
    }
}
