/*
 * Maps an exam session and turns its stored metodik code into a display name read from the
 * language table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace NetExam.DataAccess.DB.Entities
{
    public class Exam
    {
        /// <summary>
        /// Starts both collections empty, so a new exam can take students and archive rows before
        /// it is saved.
        /// </summary>
        public Exam()
        {
            this.ExamStudents = new HashSet<ExamStudent>();
            this.ExamArchives = new HashSet<ExamArchive>();
        }
        
        public System.Guid id { get; set; }
        public System.Guid instructor_id { get; set; }
        public System.DateTime dt { get; set; }
        public int metodik { get; set; }
        public Nullable<int> errorCount { get; set; }
        public int timeLimit { get; set; }
        public bool isRandomAnswersTicket { get; set; }
        /// <summary>
        /// These are the codes 0 to 5 that key the name table; because they are private, other code
        /// passes raw numbers.
        /// </summary>
        private const int TestProcedureOld = 0;
        private const int TestProcedureNew = 1;
        private const int TestProcedureDopog = 2;
        private const int TestProcedureDopogCistern = 3;
        private const int TestProcedureDopogClass1 = 4;
        private const int TestProcedureDopogClass7 = 5;

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
        public virtual Instructor Instructor { get; set; }
        public virtual ICollection<ExamArchive> ExamArchives { get; set; }

        // Игнорируем при маппинге по БД
        [NotMapped]
        public string TestProcedureName => GetTestProcedureName();

        /// <summary>
        /// Filled once from Common.Language.Instance when the type is first used, so a later
        /// language change does not alter these names.
        /// </summary>
        private static readonly IDictionary<int, string> TestProcedureNameDictionary = new Dictionary<int, string>
        {
            [TestProcedureOld] = Common.Language.Instance.Get("PrintStudentForm.OldM", "Старая"),
            [TestProcedureNew] = Common.Language.Instance.Get("PrintStudentForm.NewM", "Действующая"),
            [TestProcedureDopog] = Common.Language.Instance.Get("PrintStudentForm.DOPOG_M", "ОГ: базовый курс"),
            [TestProcedureDopogCistern] = Common.Language.Instance.Get("PrintStudentForm.DOPOG_CISTERN_M", "ОГ: Спец. курс по перевозке грузов в цистернах."),
			[TestProcedureDopogClass1] = Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class1", "ОГ: Cпец. курс по перевозке грузов класса 1"),
			[TestProcedureDopogClass7] = Common.Language.Instance.Get("PrintStudentForm.DOPOG_Class7", "ОГ: Cпец. курс по перевозке грузов класса 7")
		};

        /// <summary>
        /// Returns the name for metodik, or a fixed English error text when the code has no entry,
        /// for example metodik 6.
        /// </summary>
        public string GetTestProcedureName()
        {
            if (!TestProcedureNameDictionary.TryGetValue(metodik, out var name))
            {
                return "Error: Unknown TestProcedure";
            }

            return name;
        }
    }
}
