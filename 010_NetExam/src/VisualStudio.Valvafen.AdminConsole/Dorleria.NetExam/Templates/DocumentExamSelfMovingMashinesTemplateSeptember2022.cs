/*
 * Supplies the two footer texts for one variant of the self-propelled-machine exam template;
 * construction is passed straight to the base class. Each override appends formatted runs to the
 * TextBlock it receives, bolding the marks and thresholds, and "\n" inside a run starts a new
 * line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates
{
    class DocumentExamSelfMovingMashinesRegularTemplateSeptember2022 : DocumentExamSelfMovingMashinesRegularTemplateBase
    {
        public DocumentExamSelfMovingMashinesRegularTemplateSeptember2022(ExamArchiveEntry examArchive, double width, double height) : base(examArchive, width, height) { }

        /// <summary>
        /// Appends without clearing, so any inlines already in textbox stay in front. The rule text
        /// says a task is marked done when its penalty points total less than 5, and the overall
        /// mark is a pass at 75% of tasks done or more. For example, 3 of 4 tasks is exactly 75%
        /// and passes.
        /// </summary>
        protected override void GeneratePracticeFooter(TextBlock textbox)
        {
            textbox.Inlines.Add(new System.Windows.Documents.Run("Оценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new Run("«ВЫПОЛНИЛ»")));
            textbox.Inlines.Add(new System.Windows.Documents.Run(" за каждое задание выставляется, если сумма штрафных баллов составляет "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("менее 5")));
            textbox.Inlines.Add(new System.Windows.Documents.Run(". " + "\nОценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new Run("«НЕ ВЫПОЛНИЛ» ")));
            textbox.Inlines.Add(new System.Windows.Documents.Run(" за каждое задание выставляется, если сумма штрафных баллов составляет"));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new Run(" 5 и более.")));
            textbox.Inlines.Add(new System.Windows.Documents.Run("\nИтоговая оценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new Run("\"СДАЛ\"")));
            textbox.Inlines.Add(new Run(" выставляется, если кандидат в отведённое время правильно выполнил "));
            textbox.Inlines.Add(new Bold(new Run("не менее 75 процентов")));
            textbox.Inlines.Add(new System.Windows.Documents.Run(" общего количества заданий."));
            textbox.Inlines.Add(new System.Windows.Documents.Run("\nВ противном случае выставляется итоговая оценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new Run("\"НЕ СДАЛ\"")));

        }

        /// <summary>
        /// States the theory rule: a pass needs at least 75% of the ticket's questions answered
        /// correctly in the allotted time. For example, 15 of 20 is exactly 75% and passes. The
        /// closing full stop is added as a separate bold run.
        /// </summary>
        protected override void GenerateTheoryFooter(TextBlock textbox)
        {
            textbox.Inlines.Add(new System.Windows.Documents.Run("Оценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("«СДАЛ» ")));
            textbox.Inlines.Add(new System.Windows.Documents.Run("выставляется, если экзаменуемый в отведённое время правильно ответил "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("не менее чем на 75 процентов ")));
            textbox.Inlines.Add(new System.Windows.Documents.Run("вопросов экзаменационного билета."));
            textbox.Inlines.Add(new System.Windows.Documents.Run("\nВ противном случае ему выставляется оценка "));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("«НЕ СДАЛ»")));
            textbox.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(".")));

        }
    }
}
