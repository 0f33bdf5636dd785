/*
 * Builds a printable WPF exam sheet for one exam archive record as a fixed-size grid. The sheet
 * holds a title with a category box, the candidate's details and exam date, an examiner line, a
 * main results table, an optional additional table and a signature block. The whole element tree
 * is built once in the constructor by GenerateExamCard, and GetFrameworkElement hands it out.
 * Subclasses supply both tables and can use the helpers that load the candidate's answer rows for
 * the exam, resolve one question per question id and fetch correct answer numbers through the
 * shared Database class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Entities;
using NetExam.DataAccess.DB.OldEntities;
using NetExam.DataAccess.DB.OldResult;
using NetExam.DB;
using NetExam.Extensions;
using NetExam.Properties;
using Common;
using Dorleria.Toolkit.Extensions;
using Question = NetExam.DataAccess.DB.Question;

namespace NetExam.Template
{
    internal abstract class DocumentExamCardBase
    {
        /// <summary>
        /// Built once in the constructor and never rebuilt, so every call to GetFrameworkElement
        /// returns this same instance. A WPF element can have only one parent, so callers must
        /// place it in a single container at a time.
        /// </summary>
        readonly FrameworkElement ExamCard;

        /// <summary>
        /// Must return an element, because its result is added to the grid without a null check.
        /// </summary>
        protected abstract FrameworkElement GenerateExamCardMainTable(ExamArchive examArchive);

        /// <summary>
        /// Returning null leaves out the additional block together with the spacer that follows it.
        /// </summary>
        protected abstract FrameworkElement GenerateExamCardAdditionalTable(ExamArchive examArchive);

        /// <summary>
        /// GenerateExamCard and both abstract builders run here, before any derived constructor
        /// body. Overrides can therefore rely only on the archive argument and not on fields the
        /// subclass sets in its own constructor.
        /// </summary>
        protected DocumentExamCardBase(ExamArchive examArchive, double width, double height, bool showAdditionalBlockAlways = true)
        {
            ExamCard = GenerateExamCard(examArchive, width, height);
        }

        public FrameworkElement GetFrameworkElement()
        {
            return ExamCard;
        }

        protected virtual FrameworkElement GenerateExamCard(ExamArchive examArchive, double width, double height)
        {
            var result = new Grid();
            result.Width = width;
            result.Height = height;
            // The test "<= 10" yields eleven auto-height rows, indices 0 to 10. Row 0 is the
            // header, rows 1 to 4 hold the details and examiner, row 6 the main table, 7 a spacer,
            // 8 the additional table, 9 a spacer and 10 the signatures. Row 5 gets no child, and
            // auto rows with no content collapse to zero height.
            while (result.RowDefinitions.Count <= 10)
                result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (result.ColumnDefinitions.Count < 2)
                result.ColumnDefinitions.Add(new ColumnDefinition());

            // Header subgrid for the category box. Its right column is capped at two tenths of the
            // width, so a width of 700 gives a column of at most 140.
            var grid1 = new Grid()
            {
                Width = width,
            };
            grid1.ColumnDefinitions.Add(new ColumnDefinition());
            grid1.ColumnDefinitions.Add(new ColumnDefinition()
            {
                MaxWidth = width / 10 * 2,
            });
            // Fixed row heights of 24, 30 and 30: row 0 stays empty, row 1 holds the category box
            // and row 2 holds its small caption.
            grid1.RowDefinitions.Add(new RowDefinition()
            {
                MinHeight = 24,
                MaxHeight = 24,
            });
            grid1.RowDefinitions.Add(new RowDefinition()
            {
                MinHeight = 30,
                MaxHeight = 30,
            });
            grid1.RowDefinitions.Add(new RowDefinition()
            {
                MinHeight = 30,
                MaxHeight = 30,
            });
            result.Children.Add(grid1);
            // The subgrid and the title below both sit in outer row 0 across both columns, so they
            // overlay each other, and the category box shows at the right beside the title.
            Grid.SetColumnSpan(grid1, 2);

            // Экзаменационный лист
            var generateTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTitleFirst", "Экзаменационный лист") + "\n" + Language.Instance.Get("PrintForm.ReportTitleSecond", "проведения теоретического экзамена"));
            generateTextBlock.FontSize = 14;
            generateTextBlock.FontWeight = FontWeights.Bold;
            generateTextBlock.Margin = new Thickness(0, 0, 0, 10);
            result.Children.Add(generateTextBlock);
            Grid.SetColumnSpan(generateTextBlock, 2);

            // Категория
            var border = GenerateUtils.GetNewBorder(Database.StudentCategories[examArchive.Category]);
            ((TextBlock)border.Child).FontSize = 12;
            grid1.Children.Add(border);
            Grid.SetColumn(border, 1);
            Grid.SetRow(border, 1);

            // caption для категории или подкатегории
            var tb = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategoryCaption", "(категория (подкатегория) ТС)"));
            grid1.Children.Add(tb);
            tb.FontSize = 8;
            tb.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(tb, 1);
            Grid.SetRow(tb, 2);

            // Фамилия
            var panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastName", "Фамилия"), examArchive.LastName, "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 1);

            // Имя
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstName", "Имя"), examArchive.FirstName, "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);

            // Отчество
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleName", "Отчество"), examArchive.MidName, "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 2);

            // Дата рождения
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения"), examArchive.Birthday?.ToShortDateString() ?? "", "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 2);

            // Дата тестирования
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfThe", "Дата проведения"), examArchive.Exam.dt.ToShortDateString(), "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 3);
            // Место проведения
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportPlaceExam", "Место проведения"), "", "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 3);

            // Экзаменатор <<информация>>
            var fio = ExtractInspectorInfo(examArchive);
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), fio, Language.Instance.Get("PrintForm.InspectorDataShort", "(должность, подразделение, специальное звание, инициалы, фамилия)"));

            result.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 4);
            Grid.SetColumnSpan(panel, 2);

            // Главная таблица
            var content = GenerateExamCardMainTable(examArchive);
            result.Children.Add(content);
            Grid.SetRow(content, 6);
            Grid.SetColumnSpan(content, 2);

            // Разделитель
            generateTextBlock = GenerateUtils.GetTextBlock("");
            generateTextBlock.Margin = new Thickness(0, 0, 0, 10);
            result.Children.Add(generateTextBlock);
            Grid.SetRow(generateTextBlock, 7);

            // доп таблица с решением (если надо)
            content = GenerateExamCardAdditionalTable(examArchive);
            // Only a non-null additional table gets rows 8 and 9. Without it those auto rows stay
            // empty and take no height.
            if (content != null)
            {
                result.Children.Add(content);
                Grid.SetRow(content, 8);
                Grid.SetColumnSpan(content, 2);

                // Разделитель - опять
                generateTextBlock = GenerateUtils.GetTextBlock("");
                generateTextBlock.Margin = new Thickness(0, 0, 0, 10);
                result.Children.Add(generateTextBlock);
                Grid.SetRow(generateTextBlock, 9);
            }

            // The signature block always lands in row 10, the last row, whether or not the
            // additional table was added.
            var bottomPanel = GetBottomSignaturePanel(examArchive, true);
            result.Children.Add(bottomPanel);
            Grid.SetRow(bottomPanel, 10);
            Grid.SetColumnSpan(bottomPanel, 2);

            return result;
        }

        protected virtual Panel GetBottomSignaturePanel(ExamArchive examArchive, bool fillInspectorFIO)
        {
            var result = new Grid();
            result.Margin = new Thickness(0, 10, 0, 0);

            // The test "<= 3" yields four rows, each at least 55 high. Only rows 0 and 1 get
            // children, so the two empty rows still add at least 110 of blank space below the
            // signatures.
            while (result.RowDefinitions.Count <= 3)
                result.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 55 });
            while (result.ColumnDefinitions.Count < 3)
                result.ColumnDefinitions.Add(new ColumnDefinition());

            var studentDisplayName = examArchive.StudentDisplayShortName;

            // Row 0 is the examiner: a heading in column 0 spanning into column 1, a signature
            // line in column 1, and the examiner's short name in column 2, offset by a left margin
            // of 10.
            var generateTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            generateTextBlock.FontSize = 14;
            generateTextBlock.VerticalAlignment = VerticalAlignment.Top;
            generateTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            result.Children.Add(generateTextBlock);
            Grid.SetColumnSpan(generateTextBlock, 2);

            var panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(инициалы, фамилия)"), examArchive.InspectorDisplayShortName);
            panel.Margin = new Thickness(10, 0, 0, 0);
            result.Children.Add(panel);
            Grid.SetColumn(panel, 2);

            // Row 1 repeats the same layout for the candidate, with a wrapping heading and the
            // candidate's short name in column 2.
            generateTextBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliar", "Кандидат в водители\n(с результатом экзамена ознакомлен)"));
            generateTextBlock.FontSize = 14;
            generateTextBlock.VerticalAlignment = VerticalAlignment.Top;
            generateTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            generateTextBlock.TextWrapping = TextWrapping.Wrap;
            generateTextBlock.TextAlignment = TextAlignment.Left;

            result.Children.Add(generateTextBlock);
            Grid.SetRow(generateTextBlock, 1);

            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
            result.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);
            panel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(инициалы, фамилия)"), studentDisplayName);
            panel.Margin = new Thickness(10, 0, 0, 0);

            result.Children.Add(panel);
            Grid.SetColumn(panel, 2);
            Grid.SetRow(panel, 1);

            return result;
        }

        /// <summary>
        /// Returns every answer row stored for this exam and this student. ToList runs the query
        /// once and gives the caller a detached list.
        /// </summary>
        protected List<ExamStudent> GetExamStudents(ExamArchive examArchive)
        {
            return Database.Entity.ExamStudents
                .Where(t => t.exam_id == examArchive.Exam_id && t.student_id == examArchive.Student_id).ToList();
        }

        public IDictionary<Guid, Database.ResolvedExamStudentQuestion> GetQuestionDictByExamStudents(
            List<ExamStudent> examStudents)
        {
            // Duplicate rows for a question collapse into one entry resolved from the first row of
            // its group. For rows with question ids A, A and B, this gives two keys, and A is
            // resolved from the first A row. An empty list gives an empty dictionary.
            return examStudents.GroupBy(s => s.question_id)
                .ToDictionary(g => g.Key, g => Database.ResolveExamStudentQuestion(g.First()));
        }

        public string GetCorrectAnswerNumbers(ExamStudent examStudent)
        {
            // Delegates directly to Database.GetCorrectAnswerNumbers for the given answer row.
            return Database.GetCorrectAnswerNumbers(examStudent);
        }

        private static string ExtractInspectorInfo(ExamArchive exam)
        {
            // Each field is passed through AddExistingString in a fixed order: job title,
            // workplace, status, then short name. The collected parts are then joined with a comma
            // and a space.
            var parts = new List<string>();
            parts.AddExistingString(exam.JobTitle);
            parts.AddExistingString(exam.Workplace);
            parts.AddExistingString(exam.JobStatus);
            parts.AddExistingString(exam.InspectorDisplayShortName);
            return parts.StringJoin(", ");
        }
    }

}
