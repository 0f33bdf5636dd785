/*
 * Supplies the footer text for the July 1999 regulation's regular exam document. The base class
 * passes each footer method a TextBlock, and the method appends plain and bold runs that state the
 * grading rules for the practical and theory parts.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
    class DocumentExamSelfMovingMashinesRegularTemplateJuly1999 : DocumentExamSelfMovingMashinesRegularTemplateBase
    {
        /// <summary>
        /// The factory invokes this constructor for the July 1999 regulation; the archive entry and
        /// size pass straight through to the base.
        /// </summary>
        public DocumentExamSelfMovingMashinesRegularTemplateJuly1999(ExamArchiveEntry examArchive, double width, double height)
            : base(examArchive, width, height)
        {
        }

        /// <summary>
        /// Runs are appended after any inlines the box already holds. The rule stated here is that
        /// a task passes below 5 penalty points, one failed task may be retaken, and two failed
        /// tasks fail the exam.
        /// </summary>
        protected override void GeneratePracticeFooter(TextBlock textbox)
        {
            textbox.Inlines.Add(new Run("Оценка "));
            textbox.Inlines.Add(new Bold(new Run("«ВЫПОЛНИЛ»")));
            textbox.Inlines.Add(new Run(" за каждое задание выставляется, если сумма штрафных баллов составляет "));
            textbox.Inlines.Add(new Bold(new Run("менее 5")));
            // Line breaks are embedded as \n in the run text rather than added as LineBreak
            // inlines, so each rule starts on a new line.
            textbox.Inlines.Add(new Run(". \nОценка "));
            textbox.Inlines.Add(new Bold(new Run("«НЕ ВЫПОЛНИЛ» ")));
            textbox.Inlines.Add(new Run(" за каждое задание выставляется, если сумма штрафных баллов составляет"));
            textbox.Inlines.Add(new Bold(new Run(" 5 или более")));
            textbox.Inlines.Add(new Run(". \nИтоговая оценка "));
            textbox.Inlines.Add(new Bold(new Run("\"СДАЛ\"")));
            textbox.Inlines.Add(new Run(" выставляется если получены оценки "));
            textbox.Inlines.Add(new Bold(new Run("\"ВЫПОЛНИЛ\" ")));
            textbox.Inlines.Add(new Run(" за все задания, предусмотренные комплексом. \nВ случае, если получена оценка "));
            textbox.Inlines.Add(new Bold(new Run("«НЕ ВЫПОЛНИЛ» ")));
            textbox.Inlines.Add(new Run("за одно задание, предоставляется возможность повторно выполнить это задание.\n"));
            textbox.Inlines.Add(new Run("При положительном результате повторного выполнения задания выставляется итоговая оценка "));
            textbox.Inlines.Add(new Bold(new Run("\"СДАЛ\"")));
            textbox.Inlines.Add(new Run(", при отрицательном – "));
            textbox.Inlines.Add(new Bold(new Run("\"НЕ СДАЛ\"")));
            textbox.Inlines.Add(new Run("\nИтоговая оценка "));
            textbox.Inlines.Add(new Bold(new Run("\"НЕ СДАЛ\"")));
            textbox.Inlines.Add(new Run(" выставляется, если получена оценка "));
            textbox.Inlines.Add(new Bold(new Run("«НЕ ВЫПОЛНИЛ» ")));
            textbox.Inlines.Add(new Run(" за два задания из всех предусмотренных комплексом."));
        }

        /// <summary>
        /// States the theory pass thresholds as a fixed table of correct answers per question
        /// count, for example 7 of 8. Any lower result is a fail.
        /// </summary>
        protected override void GenerateTheoryFooter(TextBlock textbox)
        {
            textbox.Inlines.Add(new Run("Оценка "));
            textbox.Inlines.Add(new Bold(new Run("«СДАЛ» ")));
            textbox.Inlines.Add(new Run("выставляется, если экзаменуемый в отведенное время ответил правильно:\n"));
            textbox.Inlines.Add(new Run("на  4 вопроса    из  5;\nна  7 вопросов  из  8;\nна  9 вопросов  из 10;\nна  12 вопросов  из 15;\nна 18 вопросов из 20\nВ противном случае ему выставляется оценка "));
            textbox.Inlines.Add(new Bold(new Run("«НЕ СДАЛ»")));
            // The closing period is a separate bold run, so it takes the same bold style as the
            // grade before it.
            textbox.Inlines.Add(new Bold(new Run(".")));
        }
    }
}
