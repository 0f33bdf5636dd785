/*
 * Builds a printable WPF exam sheet for one archived exam entry. It lays out candidate and
 * examiner details, the vehicle category, a main answer table and an optional additional table
 * from subclasses, and a signature block. The constructor resolves services from Catel's
 * ServiceLocator, stores the flag and then calls GenerateExamCard once. GetFrameworkElement hands
 * back that same element on every call. Because the overridable methods run from the base
 * constructor, subclass overrides execute before the subclass constructor body, so they may rely
 * only on the protected fields set here.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Common;
using Dorleria.Toolkit.Extensions;
using Catel.IoC;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// Subclasses supply the two answer tables. They may override the whole card or the signature
    /// block.
    /// </summary>
    internal abstract class DocumentExamCardBase : IFrameworkElementGenerator
	{
        /// <summary>
        /// Built once in the constructor and never rebuilt, so later changes to the archive entry
        /// do not reach it.
        /// </summary>
        private readonly FrameworkElement exam_card;
        /// <summary>
        /// Assigned before GenerateExamCard runs, so overrides called during construction already
        /// see the caller's value.
        /// </summary>
        protected readonly bool _showAdditionalBlockAlways;
        private readonly IStudentCategoryService _studentCategories;
        protected readonly IAnswerService _answerService;
        protected readonly ITicketService _ticketService;
        protected readonly IExamService _examService;
        protected readonly IExamStudentService _examStudentsService;
        protected readonly IQuestionService _questionService;
        protected DocumentExamCardBase(ExamArchiveEntry examArchive, double width, double height, bool showAdditionalBlockAlways = true)
        {
			// All services are resolved before the card is generated, because the category lookup
			// and the subclass table builders use them during construction.
			_studentCategories = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.IStudentCategoryService>();
			_answerService = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.IAnswerService>();
			_ticketService = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.ITicketService>();
			_examService = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.IExamService>();
			_examStudentsService = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.IExamStudentService>();
			_questionService = ServiceLocator.Default.ResolveType<Dorleria.NetExam.Service.IQuestionService>();

            _showAdditionalBlockAlways = showAdditionalBlockAlways;
            // Must stay last: the abstract table builders called from here depend on the services
            // and flag assigned above.
            exam_card = GenerateExamCard(examArchive, width, height);
		}

        /// <summary>
        /// The result goes into root row 6 across both columns without a null check, so
        /// implementations must return an element.
        /// </summary>
        protected abstract FrameworkElement GenerateExamCardMainTable(ExamArchiveEntry examArchive);

        /// <summary>
        /// Returning null is allowed. Rows 8 and 9 then stay empty and, being Auto height, collapse
        /// to nothing.
        /// </summary>
        protected abstract FrameworkElement GenerateExamCardAdditionalTable(ExamArchiveEntry examArchive);

        public FrameworkElement GetFrameworkElement()
        {
            return exam_card;
        }

        /// <summary>
        /// Root row plan: 0 title and category box, 1–3 paired personal fields, 4 examiner, 5
        /// unused, 6 main table, 7 spacer, 8 additional table, 9 spacer, 10 signatures.
        /// </summary>
        protected virtual FrameworkElement GenerateExamCard(ExamArchiveEntry examArchive, double width, double height)
		{
            Grid root = new Grid() { Width = width, Height = height };

            // Заполняем корневую сетку двумя колонками и 11 строками
            while(root.RowDefinitions.Count <= 10)
                root.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            while (root.ColumnDefinitions.Count < 2)
                root.ColumnDefinitions.Add(new ColumnDefinition());

            #region Состав РЭО

            TextBlock examBottomSignatureTextEmptyLine;
            DockPanel panel;
            // The right column is capped at two tenths of the width, so a width of 700 gives at
            // most 140. The fixed rows total 84 units.
            Grid panelInfo = new Grid() { Width = width };
            panelInfo.ColumnDefinitions.Add(new ColumnDefinition());
            panelInfo.ColumnDefinitions.Add(new ColumnDefinition() { MaxWidth = width / 10 * 2 });
            panelInfo.RowDefinitions.Add(new RowDefinition() { MinHeight = 24, MaxHeight = 24 });
            panelInfo.RowDefinitions.Add(new RowDefinition() { MinHeight = 30, MaxHeight = 30 });
            panelInfo.RowDefinitions.Add(new RowDefinition() { MinHeight = 30, MaxHeight = 30 });
            // Both panelInfo and the title sit in root row 0 and overlap. panelInfo's empty
            // 24-unit first row leaves room for the title, and the category box appears below it
            // on the right.
            root.Children.Add(panelInfo);
            Grid.SetColumnSpan(panelInfo, 2);

            // Заголовки
            TextBlock panelInfoTitle = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportTitleFirst", "Экзаменационный лист") + "\n" + Language.Instance.Get("PrintForm.ReportTitleSecond", "проведения теоретического экзамена"));
            panelInfoTitle.FontSize = 14;
            panelInfoTitle.FontWeight = FontWeights.Bold;
            panelInfoTitle.Margin = new Thickness(0, 0, 0, 10);
            root.Children.Add(panelInfoTitle);
            Grid.SetColumnSpan(panelInfoTitle, 2);
            // Правая верхняя ячейка в ФИО
            Border panelInfoTitleCategory = GenerateUtils.GetNewBorder(this._studentCategories.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value);
            ((TextBlock)panelInfoTitleCategory.Child).FontSize = 12;
            // The box text is the category whose Key equals examArchive.VehicleCategory. First
            // throws InvalidOperationException when none matches, so an unknown category stops the
            // whole card from being built.
            panelInfo.Children.Add(panelInfoTitleCategory);
            Grid.SetColumn(panelInfoTitleCategory, 1);
            Grid.SetRow(panelInfoTitleCategory, 1);
            TextBlock panelInfoTitleCategoryTitle = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportCategoryOrSubcategoryCaption", "(категория (подкатегория) ТС)"));
            panelInfo.Children.Add(panelInfoTitleCategoryTitle);
            panelInfoTitleCategoryTitle.FontSize = 8;
            panelInfoTitleCategoryTitle.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(panelInfoTitleCategoryTitle, 1);
            Grid.SetRow(panelInfoTitleCategoryTitle, 2);

            // Левая верхняя ячейка в ФИО
            // Фамилия
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportLastName", "Фамилия"), examArchive.LastName);
            // Personal fields fill root rows 1–3 two per row, left column then right. panelInfo
            // spans only row 0, so these rows do not collide with it.
            root.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 1);
            // Имя
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportFirstName", "Имя"), examArchive.FirstName);
            root.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 1);
            // Отчество
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportMiddleName", "Отчество"), examArchive.MiddleName);
            root.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 2);
            // Дата рождения
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportBirthday", "Дата рождения"), examArchive.Birthday.ToShortDateString());
            root.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 2);
            // Дата проведения
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportDateExamOfThe", "Дата проведения"), examArchive.Exam.Dt.ToShortDateString());
            root.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 3);
            // Место проведения
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.ReportPlaceExam", "Место проведения"), "");
            // The place is printed with empty content, leaving a labelled blank line.
            root.Children.Add(panel);
            Grid.SetColumn(panel, 1);
            Grid.SetRow(panel, 3);
            // Экзаменатор
            string inspectorInfo = $"{examArchive.JobTitle}, {(!string.IsNullOrEmpty(examArchive.Workplace) ? examArchive.Workplace + "," : "")} {examArchive.JobStatus}, {examArchive.InspectorLastName} {examArchive.InspectorFirstName} {examArchive.InspectorMiddleName}";
            // With Workplace "Dept" the text reads "Title, Dept, Status, L F M". An empty
            // Workplace gives "Title,  Status, L F M" with a double space, because the space after
            // the conditional part stays.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"), inspectorInfo, Language.Instance.Get("PrintForm.InspectorDataShort", "(должность, подразделение, звание, Ф.И.О.)"));
            root.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 4);
            Grid.SetColumnSpan(panel, 2);

            #endregion Состав РЭО


            #region Организация области форм ответов и создание форм ОБЩИХ вопросов билета

            // Row 5 gets no element, so as an Auto row it adds no height between the examiner line
            // and this table.
            var tableMain = GenerateExamCardMainTable(examArchive);
            root.Children.Add(tableMain);
            Grid.SetRow(tableMain, 6);
            Grid.SetColumnSpan(tableMain, 2);

            // An empty text block whose 10-unit bottom margin acts as a gap. The variable is
            // reused for the second gap.
            examBottomSignatureTextEmptyLine = GenerateUtils.GetTextBlock("");
            examBottomSignatureTextEmptyLine.Margin = new Thickness(0, 0, 0, 10);
            root.Children.Add(examBottomSignatureTextEmptyLine);
            Grid.SetRow(examBottomSignatureTextEmptyLine, 7);

            #endregion Организация области форм ответов и создание форм ОБЩИХ вопросов билета


            #region Область подписи после ответов

            var tableAdditional = GenerateExamCardAdditionalTable(examArchive);
            // The second gap is added only together with the additional table, so a null table
            // leaves no extra spacing.
            if (tableAdditional != null)
            {
                root.Children.Add(tableAdditional);
                Grid.SetRow(tableAdditional, 8);
                Grid.SetColumnSpan(tableAdditional, 2);

                examBottomSignatureTextEmptyLine = GenerateUtils.GetTextBlock("");
                examBottomSignatureTextEmptyLine.Margin = new Thickness(0, 0, 0, 10);
                root.Children.Add(examBottomSignatureTextEmptyLine);
                Grid.SetRow(examBottomSignatureTextEmptyLine, 9);
            }

            // Passing true prints the examiner's initials beside the signature line.
            var examBottomSignaturesPanel = GetBottomSignaturePanel(examArchive, true);
            root.Children.Add(examBottomSignaturesPanel);
            Grid.SetRow(examBottomSignaturesPanel, 10);
            Grid.SetColumnSpan(examBottomSignaturesPanel, 2);

            #endregion Область подписи после ответов

            return root;
        }

        /// <summary>
        /// Получить панель подписей внизу Эк.Л.
        /// </summary>
        /// <returns></returns>
        protected virtual Panel GetBottomSignaturePanel(ExamArchiveEntry examArchive, bool fillInspectorFIO)
        {
            // Four rows of at least 55 units and three columns are created. Only rows 0 and 1
            // receive children, yet rows 2 and 3 still reserve height through MinHeight.
            Grid panel = new Grid();
            panel.Margin = new Thickness(0, 10, 0, 0);
            while (panel.RowDefinitions.Count <= 3)
                panel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 55 });
            while (panel.ColumnDefinitions.Count < 3)
                panel.ColumnDefinitions.Add(new ColumnDefinition());

            // Read before the grid is filled and used for the candidate's name line in row 1.
            string studentResultName = examArchive.StudentDisplayShortName;

            TextBlock b = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.Inspector", "Экзаменатор"));
            b.FontSize = 14;
            b.VerticalAlignment = VerticalAlignment.Top;
            b.HorizontalAlignment = HorizontalAlignment.Left;
            panel.Children.Add(b);
            // The label spans columns 0–1 while the signature line is placed in column 1, so the
            // two share that cell.
            Grid.SetColumnSpan(b, 2);

            // Подпись экзаменатора
            var signPanel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.InspectorSignature", "(подпись экзаменатора)"));
            panel.Children.Add(signPanel);
            Grid.SetColumn(signPanel, 1);

            // Фамилия имя отчество экзаменатора
            string inspectorFullName = "";
            if (fillInspectorFIO)
            {
                // For last name "L", first name "Fname" and middle name "Mid" this gives "L F.
                // M.". An empty middle name is skipped by the IsNullOrEmpty check, giving "L F. "
                // with a trailing space.
                inspectorFullName = $"{examArchive.InspectorLastName} {examArchive.InspectorFirstName.SubstringSafe(0, 1)}. {(!string.IsNullOrEmpty(examArchive.InspectorMiddleName) ? examArchive.InspectorMiddleName.Substring(0, 1) + "." : "")}";
            }
            // When fillInspectorFIO is false the name line is left blank for handwriting. The
            // caption reuses the same "(Ф.И.О.)" key as the candidate's name.
            signPanel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), inspectorFullName);
            // The left margin of 10 separates the name line from the signature line in the column
            // beside it.
            signPanel.Margin = new Thickness(10, 0, 0, 0);
            panel.Children.Add(signPanel);
            Grid.SetColumn(signPanel, 2);

            b = GenerateUtils.GetTextBlock(Language.Instance.Get("PrintForm.ReportRusultIsFamiliar", "С результатом экзамена ознакомлен"));
            b.FontSize = 14;
            b.VerticalAlignment = VerticalAlignment.Top;
            b.HorizontalAlignment = HorizontalAlignment.Left;
            panel.Children.Add(b);
            Grid.SetColumnSpan(b, 2);
            // Row 1 repeats the row 0 pattern for the candidate: label across columns 0–1,
            // signature in column 1, name in column 2.
            Grid.SetRow(b, 1);

            // Подпись кандидата
            signPanel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportSignLower", "(подпись кандидата в водители)"));
            panel.Children.Add(signPanel);
            Grid.SetColumn(signPanel, 1);
            Grid.SetRow(signPanel, 1);

            //Фамилия имя отчество кандидата
            signPanel = GenerateUtils.GetPanelSignature(Language.Instance.Get("PrintForm.ReportFioStudent", "(Ф.И.О.)"), studentResultName);
            signPanel.Margin = new Thickness(10, 0, 0, 0);
            panel.Children.Add(signPanel);
            Grid.SetColumn(signPanel, 2);
            Grid.SetRow(signPanel, 1);

            return panel;
        }
    }
}
