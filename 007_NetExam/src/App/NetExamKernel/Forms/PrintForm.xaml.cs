/*
 * Builds on-screen print previews of one exam's paperwork as WPF fixed documents: a theory exam
 * card for each student, a protocol table listing every student, and two practical-exam sheets per
 * student built from XAML resource templates. PrintDialogShow creates the window, stores the exam
 * in CurrectExam, fills the student combo box and shows the window modally. Each print handler
 * then makes a new FixedDocument, hands it to docView and adds pages produced by the generator
 * methods. All generators read the same state: CurrectExam, the chAllStudetns checkbox (every
 * student or only the cbStudents selection) and LocalizationService, which supplies each label
 * with a Russian fallback. CurrectExam must be set before any handler or generator runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NetExam.Controls;
using Dorleria.NetExam.Infrastructure.Services;
using System.Windows.Documents;
using Dorleria.NetExam.Infrastructure.Entities;
using System.Windows.Media;
using Dorleria.IA_Testing;
using Microsoft.Practices.Unity;
using Dorleria.Toolkit.WPF.Localization;
namespace NetExam.Forms
{
    /// <summary>
    /// Interaction logic for PrintForm.xaml
    /// </summary>
    public partial class PrintForm : Window
    {
    	/// <summary>
    	/// The Dependency attribute marks this property for Unity property injection.
    	/// GenerateExamCardTable calls it to look up bonus ticket names, but only when the student
    	/// has bonus tickets.
    	/// </summary>
    	[Dependency]
		public ITicketService TicketService { get; set; }
		
        /// <summary>
        /// The constructor is private, so callers open the window through PrintDialogShow, which
        /// also sets the exam state that every handler relies on.
        /// </summary>
        private PrintForm()
        {
            // Injection runs before any control exists, so TicketService is in place before a
            // handler can fire.
            this.BuildUp();
        	
            // This must come before the assignments below, because they write to named controls
            // that only exist once the XAML has been loaded.
            this.InitializeComponent();
            // Each label is looked up by its localization key; the second argument is the Russian
            // text used when the key has no value.
            this.txtDateExam.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.DateExam", "Дата экзамена: ");
            this.txtFio.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.Fio", "ФИО кандидата: ");
            this.chAllStudetns.Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.AllStudetns", "Печатать результаты всех кандидатов");
            this.mnSheetByPage.Header = LocalizationService.Instance.GetValueOrDefault("PrintForm.SheetByPage", "Один лист на странице");
            this.mn2SheetByPage.Header = LocalizationService.Instance.GetValueOrDefault("PrintForm.2SheetByPage", "Два листа на странице");
            this.txGenerateReport1.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.GenerateReport1", "Сформировать экзаменационный лист теоретического экзамена");
            this.btGenerateReport2.Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.GenerateReport2", "Сформировать протокол экзамена");
            this.txResultTest.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.ResultTest", "Результаты тестирования кандидатов");
        }

        /// <summary>
        /// This is the exam that every generator reads. It stays null until PrintDialogShow sets
        /// it, and any handler run before then would throw on the first member access.
        /// </summary>
        public Exam CurrectExam { get; set; }

        /// <summary>
        /// Static entry point. The exam must be non-null, its ExamStudents must be filled in, and
        /// every student needs a non-null Name because the sort calls ToUpper. A null student
        /// selects the first list entry. ShowDialog blocks until the window is closed.
        /// </summary>
        public static void PrintDialogShow(Dorleria.NetExam.Infrastructure.Entities.Exam exam, Dorleria.NetExam.Infrastructure.Entities.Student student)
        {
            var wnd = new PrintForm();
            wnd.ShowInTaskbar = false;

            // The settings panel binds to the exam itself, while CurrectExam serves the
            // code-behind.
            wnd.gridSettings.DataContext = exam;
            wnd.CurrectExam = exam;

            // Owning the window by the main window keeps the dialog above it and minimizes it
            // together with it.
            wnd.Owner = Application.Current.MainWindow;

            // ExamStudents holds one row per student and question, so Distinct collapses them to
            // one entry per student (by the Student type's equality). This list sorts on the
            // upper-cased name, while CurrentExamStudents sorts on the raw name, so the combo box
            // order and the batch print order can differ in letter case handling.
            wnd.cbStudents.ItemsSource = exam.ExamStudents.Select(s => s.Student).Distinct().OrderBy(s => s.Name.ToUpper());
            if (student == null)
            {
                wnd.cbStudents.SelectedIndex = 0;
            }
            else
            {
                // SelectedItem only takes effect when the student equals one of the listed items.
                // Otherwise nothing is selected, and the single-student print paths pass null on
                // through their "as Student" casts.
                wnd.cbStudents.SelectedItem = student;
            }


            wnd.ShowDialog();
        }



        /// <summary>
        /// Same distinct list as the combo box, but ordered by Name as stored. Because the query is
        /// deferred, it reads CurrectExam again each time it is enumerated.
        /// </summary>
        public IEnumerable<Student> CurrentExamStudents
        {
            get { return CurrectExam.ExamStudents.Select(s => s.Student).Distinct().OrderBy(s => s.Name); }
        }

        /// <summary>
        /// When the all-students box is checked, the button opens its own context menu so the user
        /// can pick a page layout. Otherwise the selected student's card goes straight to the
        /// one-card-per-page layout.
        /// </summary>
        private void Btn_Print_Click(object sender, RoutedEventArgs e)
        {
            if (chAllStudetns.IsChecked.GetValueOrDefault())
            {
                (sender as Button).ContextMenu.IsOpen = true;
            }
            else MM_OneCard(sender, e);
        }


        /// <summary>
        /// Lays out one exam card per page. A new document is built on every call, so the previous
        /// preview is replaced, not appended to.
        /// </summary>
        private void MM_OneCard(object sender, RoutedEventArgs e)
        {
            FixedDocument fdDocument = new FixedDocument();
            // The viewer is pointed at the empty document first; pages added below fill it in.
            docView.Document = fdDocument;
            if (chAllStudetns.IsChecked.GetValueOrDefault())
            {
                // In batch mode there is one page for each distinct student of the exam, in
                // CurrentExamStudents order.
                foreach (var curStudent in CurrentExamStudents)
                {
                    var page = new PageContent()
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                    };
                    fdDocument.Pages.Add(page);
                    page.Child = new FixedPage();
                    page.Child.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // Each card comes from GenerateExamCard with the fixed arguments 750 and 500,
                    // the same in every layout in this file.
                    page.Child.Children.Add(GenerateExamCard(curStudent, 750, 500));
                    // Children[0] is the card added on the line above, because the FixedPage was
                    // just created and starts empty. It is offset 25 units from the left and top
                    // edges.
                    FixedPage.SetLeft(page.Child.Children[0], 25);
                    FixedPage.SetTop(page.Child.Children[0], 25);
                }
            }
            else
            {
                // Single-student mode gives exactly one page holding the card of whoever is
                // selected in cbStudents.
                fdDocument.Pages.Add(new PageContent
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                });
                fdDocument.Pages[0].Child = new FixedPage();
                fdDocument.Pages[0].Child.HorizontalAlignment = HorizontalAlignment.Stretch;
                fdDocument.Pages[0].Child.Children.Clear();

                // The "as" cast gives null when no student is selected, and that null is passed
                // unchanged to GenerateExamCard.
                fdDocument.Pages[0].Child.Children.Add(GenerateExamCard(cbStudents.SelectedItem as Student, 750, 500));
                FixedPage.SetLeft(fdDocument.Pages[0].Child.Children[0], 25);
                FixedPage.SetTop(fdDocument.Pages[0].Child.Children[0], 25);
            }

        }

        /// <summary>
        /// Two cards per page in batch mode. Students alternate between the top slot of a new page
        /// and the bottom slot of the current page, so 5 students give the pages [1,2], [3,4], [5].
        /// Single-student mode is the same as in MM_OneCard.
        /// </summary>
        private void MM_TwoCard(object sender, RoutedEventArgs e)
        {
            FixedDocument fdDocument = new FixedDocument();
            docView.Document = fdDocument;

            if (chAllStudetns.IsChecked.GetValueOrDefault())
            {
                // True means the next student opens a new page. It starts true, so the first
                // student always gets a fresh page.
                bool flag = true; // подготовка страницы
                // This placeholder is never added to the document; the first loop pass replaces it
                // because flag starts true.
                PageContent page = new PageContent();
                foreach (var curStudent in CurrentExamStudents)
                {
                    if (flag)
                    {
                        page = new PageContent()
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                        };
                        fdDocument.Pages.Add(page);
                        page.Child = new FixedPage();
                        page.Child.HorizontalAlignment = HorizontalAlignment.Stretch;
                        page.Child.Children.Add(GenerateExamCard(curStudent, 750, 500));
                        FixedPage.SetLeft(page.Child.Children[0], 25);
                        FixedPage.SetTop(page.Child.Children[0], 25);

                    }
                    else
                    {
                        // The else branch only runs after the if branch has created the page, so
                        // page.Child is never the unused placeholder here.
                        page.Child.Children.Add(GenerateExamCard(curStudent, 750, 500));
                        // Index 1 is the second card: each page receives its first card at index 0
                        // in the branch above and at most one more here.
                        FixedPage.SetLeft(page.Child.Children[1], 25);
                        // The second card keeps the same left offset and starts at top 520, below
                        // the first card placed at top 25.
                        FixedPage.SetTop(page.Child.Children[1], 520);
                    }
                    // Flipping the flag after each student gives the odd/even pairing: 1st, 3rd,
                    // 5th open pages, 2nd and 4th fill them.
                    flag = !flag;
                }

            }
            else
            {
                fdDocument.Pages.Add(new PageContent
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                });

                fdDocument.Pages[0].Child = new FixedPage();
                fdDocument.Pages[0].Child.HorizontalAlignment = HorizontalAlignment.Stretch;
                fdDocument.Pages[0].Child.Children.Clear();
                fdDocument.Pages[0].Child.Children.Add(GenerateExamCard(cbStudents.SelectedItem as Student, 750, 500));
                FixedPage.SetLeft(fdDocument.Pages[0].Child.Children[0], 25);
                FixedPage.SetTop(fdDocument.Pages[0].Child.Children[0], 25);
            }

        }

        /// <summary>
        /// Appends one page holding element p at left 28, top 15; the practical-sheet printing uses
        /// it. WPF rejects adding an element that already has a parent, so p must be newly created
        /// for each call.
        /// </summary>
        protected void new_page(FixedDocument doc, FrameworkElement p)
        {
            PageContent page = new PageContent()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            doc.Pages.Add(page);

            page.Child = new FixedPage();
            page.Child.HorizontalAlignment = HorizontalAlignment.Stretch;
            
            page.Child.Children.Add(p);
            FixedPage.SetLeft(page.Child.Children[0], 28);
            FixedPage.SetTop(page.Child.Children[0], 15);
        }

        #region Печать Протокола
        /// <summary>
        /// The protocol ignores the all-students checkbox: GenerateProtokol always lists every
        /// student of the exam and returns the pages in print order.
        /// </summary>
        private void Btn_Print_Protokol_Click(object sender, RoutedEventArgs e)
        {
            FixedDocument fdDocument = new FixedDocument();
            docView.Document = fdDocument;
            GenerateProtokol().ForEach(p => fdDocument.Pages.Add(p));
        }
        #endregion

		#region Печать листов практического экзамена
		/// <summary>
		/// Each student gets two consecutive pages, sheet 1 then sheet 2, so batch mode produces 2
		/// × N pages for N students.
		/// </summary>
		private void Btn_Print_CardPraktik(object sender, RoutedEventArgs e)
        {
            FixedDocument fdDocument = new FixedDocument();
            docView.Document = fdDocument;
            if (chAllStudetns.IsChecked.GetValueOrDefault())
            {
                foreach (var curStudent in CurrentExamStudents)
                {
                    new_page(fdDocument, GenerateCardPraktik(curStudent, 1));
                    new_page(fdDocument, GenerateCardPraktik(curStudent, 2));
                }
            }
            else
            {
                var curStudent = cbStudents.SelectedItem as Student;
                new_page(fdDocument, GenerateCardPraktik(curStudent, 1));
                new_page(fdDocument, GenerateCardPraktik(curStudent, 2));
            }
        }
		#endregion
        
        
        #region Генерация документов

        #region Вспомогательные функции для генерации документов
        /// <summary>
        /// Basic table cell used by every grid here: centered, wrapped text inside a 0.5-unit black
        /// border.
        /// </summary>
        public Border GetNewBorder(string str)
        {
            return new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(.5),
                Child = GetTextBlock(str)
            };
        }

        /// <summary>
        /// Centered, wrapping text. Callers change the alignment or font size afterwards where a
        /// line should sit at the top or be larger.
        /// </summary>
        public TextBlock GetTextBlock(string str)
        {
            return new TextBlock()
                {
                    Text = str,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                };
        }

        /// <summary>
        /// Turns a comma-separated list of zero-based numbers into one-based ones, for example
        /// "0,2" becomes "1,3". int.Parse throws on any empty or non-numeric part, such as a
        /// trailing comma, which is why callers skip null or empty answers before calling.
        /// </summary>
        public string Inc(string str)
        {
            return string.Join(",", str.Split(new string[] { "," }, StringSplitOptions.None).ToList().Select(s => ((int.Parse(s) + 1)).ToString()).ToArray());
        }
        #endregion

        #region Печать таблицы экзаменационного листа
        /// <summary>
        /// Builds the theory answer grid for one student. Row 0 holds the headers, row 1 the
        /// question numbers 1..qs, row 2 the main answers, and rows 3 and 4 the answers to bonus
        /// tickets 1 and 2. Rows 5–7 hold the examiner marks (the correct answers for each wrong
        /// one), and row 8 the final result. Columns 0–1 are labels, 2..qs+1 are questions and qs+2
        /// is the signature column.
        /// </summary>
        public FrameworkElement GenerateExamCardTable(Student curStudent)
        {
            var grid = new Grid();
            Guid Block1TicketId = Guid.Empty;
            Guid Block2TicketId = Guid.Empty;
            // These are the distinct ticket ids of this student's bonus rows. One or two ids fill
            // the block slots in order; zero, or more than two, leave both slots empty.
            var tickets = CurrectExam.ExamStudents.Where(q => q.Student.Id == curStudent.Id && q.IsBonus).Select(q => q.ExamQuestion.Ticket.Id).Distinct().ToList();
            var balet = CurrectExam.Metodik == 2 || CurrectExam.Metodik == 5 ? true : false;
            int qs = balet ? (CurrectExam.Metodik == 2 ? 25 : (CurrectExam.Metodik == 5 ? 15 :20)) : 20; // число вопросов в билете
            // The column count follows the student's actual number of non-bonus questions in this
            // exam; for example 20 questions give 23 columns.
            qs = curStudent.ExamStudents.Where(s => s.Exam.Id == CurrectExam.Id && !s.IsBonus).Select(es => es.ExamQuestion).Count();
            // Every branch ends with nine rows, each at least 25 tall; the branches differ only in
            // which block ticket ids are set.
            if (tickets.Count == 2)
            {
                Block1TicketId = tickets[0];
                Block2TicketId = tickets[1];
                while (grid.RowDefinitions.Count < 9)
                    grid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });
            }
            else if (tickets.Count == 1)
            {
                Block1TicketId = tickets[0];
                while (grid.RowDefinitions.Count < 9)
                    grid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });
            }
            else
                while (grid.RowDefinitions.Count < 9) grid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            // Two label columns plus qs question columns plus one signature column. Their default
            // star width shares the space left by the fixed widths set at the end.
            while (grid.ColumnDefinitions.Count < qs + 3)
                grid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 5 });

            Border b = new Border();

            var index = 1;
            // j picks the data row (1 numbers, 2 main answers, 3 bonus block 1, 4 bonus block 2).
            // For each j, index runs over the questions 1..qs and is reset to 1 afterwards.
            for (int j = 1; j < 5; j++)
            {
                while (index <= qs)
                {
                    #region ROW
                    b = null;
                    if (j == 1) // строка с ответами
                        b = GetNewBorder(index.ToString());

                    if (j == 2)
                    {
                        // First throws if the student has no main question whose OriginalNum
                        // equals index − 1. The layout therefore assumes zero-based OriginalNum
                        // values 0..qs−1, so column index 1 shows OriginalNum 0.
                        ExamStudent es = CurrectExam.ExamStudents.First(s => s.Student.Id == curStudent.Id && !s.IsBonus && s.ExamQuestion.OriginalNum == index - 1);
                        // A dash marks a question left unanswered; otherwise the stored zero-based
                        // answer numbers are shown one-based.
                        if (string.IsNullOrEmpty(es.AnswerNumber))
                            b = GetNewBorder("-");
                        else
                            b = GetNewBorder(Inc(es.AnswerNumber));

                        // A correct answer leaves the mark cell blank. A wrong one lists the
                        // one-based numbers of all correct options, so correct OrdinalNumbers 1
                        // and 3 print as "2,4".
                        if (es.IsCorrect)
                            grid.Children.Add(GetNewBorder(""));
                        else
                            grid.Children.Add(
                                GetNewBorder(string.Join(",",
                                                         es.ExamQuestion.ShadowAnswers.Where(a => a.IsCorrect).Select(
                                                             a => (a.OrdinalNumber + 1).ToString()).ToArray())));
                        // Each mark cell sits three rows below its answer row: j = 2, 3, 4 map to
                        // rows 5, 6, 7.
                        Grid.SetRow(grid.Children.Last(), j + 3);
                        Grid.SetColumn(grid.Children.Last(), index + 1);
                    }

                    if (j == 3)
                    {
                        // Bonus lookups use FirstOrDefault, so a question missing from a bonus
                        // ticket leaves blank answer and mark cells instead of throwing.
                        if (Block1TicketId != Guid.Empty)
                        {
                            var es = CurrectExam.ExamStudents.FirstOrDefault(s => s.IsBonus && s.Student.Id == curStudent.Id && s.ExamQuestion.OriginalNum == index - 1 && s.ExamQuestion.Ticket.Id == Block1TicketId);
                            if (es == null)
                            {
                                b = GetNewBorder("");
                                grid.Children.Add(GetNewBorder(""));
                                Grid.SetRow(grid.Children.Last(), j + 3);

                                Grid.SetColumn(grid.Children.Last(), index + 1);
                            }
                            else if (es != null)
                            {
                                if (string.IsNullOrEmpty(es.AnswerNumber))
                                    b = GetNewBorder("-");
                                else
                                    b = GetNewBorder(Inc(es.AnswerNumber));
                                if (!es.IsCorrect)
                                    grid.Children.Add(
                                        GetNewBorder(string.Join(",",
                                                                 es.ExamQuestion.ShadowAnswers.Where(a => a.IsCorrect).
                                                                     Select(a => (a.OrdinalNumber + 1).ToString()).ToArray
                                                                     ())));
                                else
                                    grid.Children.Add(GetNewBorder(""));
                                Grid.SetRow(grid.Children.Last(), j + 3);
                                Grid.SetColumn(grid.Children.Last(), index + 1);
                            }
                        }
                        else
                        {
                            b = GetNewBorder("");
                            grid.Children.Add(GetNewBorder(""));
                            Grid.SetRow(grid.Children.Last(), j + 3);
                            Grid.SetColumn(grid.Children.Last(), index + 1);
                        }
                    }

                    if (j == 4)
                    {
                        // Same as block 1, but for the second bonus ticket, filling answer row 4
                        // and mark row 7.
                        if (Block2TicketId != Guid.Empty)
                        {
                            var es = CurrectExam.ExamStudents.FirstOrDefault(s => s.IsBonus && s.Student.Id == curStudent.Id && s.ExamQuestion.OriginalNum == index - 1 && s.ExamQuestion.Ticket.Id == Block2TicketId);
                            if (es == null)
                            {
                                b = GetNewBorder("");
                                grid.Children.Add(GetNewBorder(""));
                                Grid.SetRow(grid.Children.Last(), j + 3);
                                Grid.SetColumn(grid.Children.Last(), index + 1);
                            }
                            else if (es != null)
                            {
                                if (string.IsNullOrEmpty(es.AnswerNumber))
                                    b = GetNewBorder("-");
                                else
                                    b = GetNewBorder(Inc(es.AnswerNumber));
                                if (!es.IsCorrect)
                                    grid.Children.Add(
                                        GetNewBorder(string.Join(",",
                                                                 es.ExamQuestion.ShadowAnswers.Where(a => a.IsCorrect).
                                                                     Select(a => (a.OrdinalNumber + 1).ToString()).ToArray
                                                                     ())));
                                else
                                    grid.Children.Add(GetNewBorder(""));
                                Grid.SetRow(grid.Children.Last(), j + 3);
                                Grid.SetColumn(grid.Children.Last(), index + 1);
                            }
                        }
                        else
                        {
                            b = GetNewBorder("");
                            grid.Children.Add(GetNewBorder(""));
                            Grid.SetRow(grid.Children.Last(), j + 3);
                            Grid.SetColumn(grid.Children.Last(), index + 1);
                        }
                    }
                    // Safety fallback so every row/column slot gets a bordered cell and the grid
                    // lines stay continuous.
                    if (b == null) b = GetNewBorder("");
                    grid.Children.Add(b);
                    // The answer or number cell goes to row j, column index + 1, right of the two
                    // label columns.
                    Grid.SetRow(b, j);
                    Grid.SetColumn(b, index + 1);
                    #endregion
                    index++;
                }
                index = 1;
            }

            // The top-left header spans rows 0–1 and columns 0–1. With the "{1} {0}" format, the
            // localized label comes first and the ticket name from Lesson.ExtractTicketName
            // second. Metodik is cast to TestProcedure for that call.
            b = GetNewBorder(string.Format("{1} {0}", Controls.Lesson.ExtractTicketName(CurrectExam, curStudent, 1, (NetExamClient.NetExamSrvClient.TestProcedure)CurrectExam.Metodik), LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(b);
            Grid.SetColumnSpan(b, 2);
            Grid.SetRowSpan(b, 2);
            // Label for the main answer row 2, spanning both label columns.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportNumberAnswer", "Номера ответа"));

            grid.Children.Add(b);
            Grid.SetColumnSpan(b, 2);
            Grid.SetRow(b, 2);

            // Label in column 0 spanning the two bonus rows 3–4; column 1 of those rows holds the
            // per-block ticket names.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportExtensionQuestion", "Дополни- тельные вопросы"));

            grid.Children.Add(b);
            Grid.SetRowSpan(b, 2);
            Grid.SetRow(b, 3);

            // Remove(1, 7) drops seven characters starting at the second one, so the ticket name
            // must be at least 8 characters long or it throws. First() also needs the service to
            // return at least one ticket for the id. With no block ticket, "___" is printed.
            b = GetNewBorder(string.Format("{1} {0}", Block1TicketId != Guid.Empty ? TicketService.GetTicketsByIds(new[] { Block1TicketId }).First().Name.Remove(1, 7) : "___", LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(b);
            Grid.SetColumn(b, 1);
            Grid.SetRow(b, 3);

            b = GetNewBorder(string.Format("{1} {0}", Block2TicketId != Guid.Empty ? TicketService.GetTicketsByIds(new[] { Block2TicketId }).First().Name.Remove(1, 7) : "___", LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportBiletNumber", "Билет №")));
            grid.Children.Add(b); Grid.SetColumn(b, 1);
            Grid.SetRow(b, 4);
            // The examiner marks label spans rows 5–7 across both label columns, matching the
            // three mark rows filled in the loop.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportInspectorMarks", "Отметки экзаменатора"));
            grid.Children.Add(b);
            Grid.SetColumnSpan(b, 2);
            Grid.SetRow(b, 5);
            Grid.SetRowSpan(b, 3);
            // This header sits in row 0 over every question column, 2 through qs+1.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportNumberQuestions", "Номера вопросов"));

            grid.Children.Add(b);
            Grid.SetColumn(b, 2);
            Grid.SetColumnSpan(b, qs);
            // The signature header spans rows 0–1 in the last column; the blank cell below spans
            // rows 2–7 to leave room to sign.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportSign", "Подпись кандидата в водители"));
            grid.Children.Add(b);
            Grid.SetColumn(b, qs + 2);
            Grid.SetRowSpan(b, 2);
            grid.ColumnDefinitions[qs + 2].Width = new GridLength(0, GridUnitType.Auto);
            b = GetNewBorder("");
            grid.Children.Add(b);
            Grid.SetColumn(b, qs + 2);
            Grid.SetRowSpan(b, 6);
            Grid.SetRow(b, 2);

            grid.ColumnDefinitions[qs + 2].Width = new GridLength(0, GridUnitType.Auto);
            // Final row: a label in columns 0–1, then the result text across the remaining qs + 1
            // columns.
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportTotalSign", "Итоговая оценка, подпись, фамилия экзаменатора"));
            grid.Children.Add(b);
            Grid.SetRow(b, 8);
            Grid.SetColumnSpan(b, 2);
            // Pass or fail comes from Lesson.ExamIsCorrect, followed by the instructor's last,
            // first and middle names.
            b = GetNewBorder(string.Format("{0}. {1}", Controls.Lesson.ExamIsCorrect(CurrectExam, curStudent, 1) ? LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportDone", "СДАН") : LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportUnDone", "НЕ СДАН"), string.Format("{0} {1} {2}", CurrectExam.Instructor.LastName, CurrectExam.Instructor.FirstName, CurrectExam.Instructor.MidName)));
            grid.Children.Add(b);
            Grid.SetRow(b, 8);
            Grid.SetColumn(b, 2);
            Grid.SetColumnSpan(b, qs + 1);
            // Fixed sizes: 80 per label column, 90 for the signature column and a 60-tall result
            // row. The question columns divide whatever width is left.
            grid.ColumnDefinitions[0].Width = new GridLength(80);
            grid.ColumnDefinitions[1].Width = new GridLength(80);
            grid.RowDefinitions[8].Height = new GridLength(60);
            grid.ColumnDefinitions[qs + 2].Width = new GridLength(90);

            return new Border() { Child = grid, BorderThickness = new Thickness(.5), BorderBrush = Brushes.Black };
        }
        #endregion

        #region Печать типового протокола

        /// <summary>
        /// Returns the localized month name for 1–12 for use in the protocol's date line; any other
        /// value gives an empty string.
        /// </summary>
        public string MonthName(int index)
        {
            switch (index)
            {
                case 1:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth1", "января");
                case 2:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth2", "февраля");
                case 3:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth3", "марта");
                case 4:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth4", "апреля");
                case 5:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth5", "мая");
                case 6:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth6", "июня");
                case 7:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth7", "июля");
                case 8:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth8", "августа");
                case 9:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth9", "сентября");
                case 10:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth10", "октября");
                case 11:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth11", "ноября");
                case 12:
                    return LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportMonth12", "декабря");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Page 1 holds a 200-tall header (title, date, workplace, examiner) plus the 150-tall
        /// column title, followed by one row per student. Paging uses a running height estimate:
        /// each student adds at least 75, and a new page with a repeated title starts once the
        /// total reaches 950. With 75-tall rows, page 1 holds 8 students (350 + 8·75 = 950) and
        /// later pages hold 11.
        /// </summary>
        public List<PageContent> GenerateProtokol()
        {
            var pages = new List<PageContent>();
            var grid = new Grid();
            while (grid.RowDefinitions.Count < 8) grid.RowDefinitions.Add(new RowDefinition());
            // The fixed height lets the page-break estimate below use grid.Height without a layout
            // pass.
            grid.Height = 200;

            Border b2;

            var tb = GetTextBlock(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportProtocol", "ПРОТОКОЛ № ___"));
            tb.FontSize = 20;
            grid.Children.Add(tb);

            // The "{3} ..." format puts the localized label first, then the day in quotes, the
            // month name and the year followed by "г.".
            tb = GetTextBlock(string.Format("{3} \"{0}\" {1} {2} г.", CurrectExam.Dt.Day, MonthName(CurrectExam.Dt.Month), CurrectExam.Dt.Year, LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportSubTitle", "приема квалификационных экзаменов от")));
            grid.Children.Add(tb);
            tb.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(tb, 1);
            b2 = GetNewBorder(CurrectExam.Instructor.WorkPlace);
            // A bottom-only border turns the cell into an underlined fill-in line; the caption
            // below it goes in the next row.
            b2.BorderThickness = new Thickness(0, 0, 0, 0.5);
            grid.Children.Add(b2);
            Grid.SetRow(b2, 2);
            tb = GetTextBlock(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportInspectionOrg", "(наименование подразделения Государственной инспекции)"));
            tb.VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(tb);
            Grid.SetRow(tb, 3);

            b2 = GetNewBorder(string.Format("{0}, {1}, {2} {3} {4}", CurrectExam.Instructor.JobStatus, CurrectExam.Instructor.JobTitle, CurrectExam.Instructor.LastName, CurrectExam.Instructor.FirstName, CurrectExam.Instructor.MidName));
            b2.BorderThickness = new Thickness(0, 0, 0, 0.5);
            grid.Children.Add(b2);
            Grid.SetRow(b2, 4);
            tb = GetTextBlock(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportSignInsertor", "экзаменатор (должность, звание, фамилия и.о.)"));
            tb.VerticalAlignment = VerticalAlignment.Top;
            grid.Children.Add(tb);
            Grid.SetRow(tb, 5);

            // The header grid and the column title stack vertically; student rows are appended to
            // the same panel in the loop.
            var sp = new StackPanel() { Orientation = Orientation.Vertical };
            sp.Children.Add(grid);
            sp.Children.Add(GetTitle());

            var p = new PageContent();
            p.Child = new FixedPage();
            p.Child.Children.Add(sp);
            FixedPage.SetTop(sp, 20);
            FixedPage.SetLeft(sp, 20);

            pages.Add(p);


            var index = 1;
            // GetTitle builds a new grid only to read its fixed Height of 150, so the starting
            // estimate is 200 + 150 = 350.
            var height = grid.Height + GetTitle().Height;
            foreach (var student in CurrentExamStudents)
            {
                // The check runs before each row is added, so a page can end slightly past 950 by
                // the last row's height.
                if (height >= 950)
                {
                    sp = new StackPanel() { Orientation = Orientation.Vertical };
                    sp.Children.Add(GetTitle());
                    p = new PageContent();
                    p.Child = new FixedPage();
                    p.Child.Children.Add(sp);
                    FixedPage.SetTop(sp, 20);
                    FixedPage.SetLeft(sp, 20);
                    pages.Add(p);
                    // A continuation page has no 200-tall header, so its count restarts at the
                    // title height alone.
                    height = GetTitle().Height;
                }
                var sgrid = GetStudentRow(index, student);
                sp.Children.Add(sgrid);
                // Measuring with unlimited space gives DesiredSize before any real layout, so
                // wrapped names that need more than 75 units are counted at their full height.
                sgrid.Measure(new Size(Double.MaxValue, Double.MaxValue));
                height += sgrid.DesiredSize.Height < 75 ? 75 : sgrid.DesiredSize.Height;
                index++;
            }

            // The signature line is added to sp, which by now is the last page's panel. An initial
            // is printed only when that name is longer than one character; a one-letter name gives
            // an empty initial.
            tb = GetTextBlock(string.Format("{3} {0} {1}. {2}.", CurrectExam.Instructor.LastName,
                                                CurrectExam.Instructor.FirstName.Length > 1 ? CurrectExam.Instructor.FirstName[0].ToString() : "",
                                                CurrectExam.Instructor.MidName.Length > 1 ? CurrectExam.Instructor.MidName[0].ToString() : "",
                                                LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportInspector", "Экзаменатор __________________")));
            tb.Margin = new Thickness(20);
            tb.HorizontalAlignment = HorizontalAlignment.Right;
            sp.Children.Add(tb);
            return pages;
        }

        /// <summary>
        /// Builds the protocol's column header with 9 columns and three 50-tall rows (height 150).
        /// Columns 0–4 span all three rows. Columns 5–8 share "results", split into theory (5–6)
        /// and practical (7–8), each with first/repeat and passed/failed columns. The fixed widths
        /// add up to 744.
        /// </summary>
        public FrameworkElement GetTitle()
        {
            var grid = new Grid();
            while (grid.ColumnDefinitions.Count < 9)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            while (grid.RowDefinitions.Count < 3)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            }

            grid.Height = 150;

            var b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.NumberPP", "№ п/п"));
            grid.Children.Add(b);
            Grid.SetRowSpan(b, 3);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportFioStudent", "Фамилия, имя, отчество экзаменуемого"));
            grid.Children.Add(b); Grid.SetColumn(b, 1);
            Grid.SetRowSpan(b, 3);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportBirthdayStudent", "Число, месяц, год рождения"));
            grid.Children.Add(b); Grid.SetColumn(b, 2);
            Grid.SetRowSpan(b, 3);

            var balet = CurrectExam.Metodik == 2 || CurrectExam.Metodik == 5 ? true : false;
            // The same Metodik test (2 or 5) as in GenerateExamCardTable switches column 3 between
            // the two localized caption keys.
            b = GetNewBorder(balet ? LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportCourseTypeStudent", "Направление обучения") : LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportCategoryTSStudent", "Категория ТС"));
            grid.Children.Add(b); Grid.SetColumn(b, 3);
            Grid.SetRowSpan(b, 3);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportEducationOrg", "Образовательное учреждение"));
            grid.Children.Add(b); Grid.SetColumn(b, 4);
            Grid.SetRowSpan(b, 3);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportResultExam", "Результаты экзаменов"));
            grid.Children.Add(b); Grid.SetColumn(b, 5);
            Grid.SetColumnSpan(b, 4);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportTheory", "теоретический"));
            grid.Children.Add(b); Grid.SetColumn(b, 5);
            Grid.SetRow(b, 1);
            Grid.SetColumnSpan(b, 2);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportPraktik", "практический"));
            grid.Children.Add(b); Grid.SetColumn(b, 7);
            Grid.SetRow(b, 1);
            Grid.SetColumnSpan(b, 2);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            grid.Children.Add(b); Grid.SetColumn(b, 5);
            Grid.SetRow(b, 2);
            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportDoneOrUndone", "сдан, не сдан"));
            grid.Children.Add(b); Grid.SetColumn(b, 6);
            Grid.SetRow(b, 2);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportFirstOrSecond", "первично или повторно"));
            grid.Children.Add(b); Grid.SetColumn(b, 7);
            Grid.SetRow(b, 2);

            b = GetNewBorder(LocalizationService.Instance.GetValueOrDefault("PrintForm.ReportDoneOrUndone", "сдан, не сдан"));
            grid.Children.Add(b); Grid.SetColumn(b, 8);
            Grid.SetRow(b, 2);

            grid.ColumnDefinitions[0].Width = new GridLength(22);
            grid.ColumnDefinitions[1].Width = new GridLength(132);
            grid.ColumnDefinitions[2].Width = new GridLength(70);
            grid.ColumnDefinitions[3].Width = new GridLength(82);
            grid.ColumnDefinitions[4].Width = new GridLength(142);
            grid.ColumnDefinitions[5].Width = new GridLength(74);
            grid.ColumnDefinitions[6].Width = new GridLength(74);
            grid.ColumnDefinitions[7].Width = new GridLength(74);
            grid.ColumnDefinitions[8].Width = new GridLength(74);

            return grid;
        }

        #endregion

        #region Печать экзаменационной карты по ПДД
        /// <summary>
        /// общая функция для формирования строки по шаблону с замещением:
        /// %y% - номер строки таблицы
        /// %text_col0% - текст ошибки
        /// %text_col1% - штрафной балл
        /// </summary>
        protected void new_row(StringBuilder s, string template, int row, int mistake_scale)
        {
            // The index row picks one of 38 texts: section headings at 0, 15 and 21, items at
            // 1–14, 16–20 and 22–33, and footer rows at 34–37. GetNewCopyGrid2 depends on these
            // positions, and a row above 37 throws IndexOutOfRangeException.
            string[] rows = new string[] {
            "А. Грубые",
            "1.1. Не уступил дорогу (создал помеху) ТС, имеющим преимущество",
            "1.2. Не уступил дорогу (создал помеху) пешеходам, имеющим преимущество",
            "1.3. Выехал на полосу встречного движения (кроме разрешенных случаев) или на трамвайные пути встречного направления",
            "1.4. Проехал на запрещающий сигнал светофора или регулировщика",
            "1.5. Не выполнил требования знаков приоритета, запрещающих и предписывающих знаков, дорожной разметки 1.1, 1.3",
            "1.6. Пересек стоп-линию (разметка 1.12) при остановке при наличии знака 2.5 или запрещающем сигнале светофора (регулировщика)",
            "1.7. Нарушил правила выполнения обгона",
            "1.8. Нарушил правила выполнения поворота",
            "1.9. Нарушил правила выполнения разворота",
            "1.10. Нарушил правила движения задним ходом",
            "1.11. Нарушил правила проезда железнодорожных переездов",
            "1.12. Превысил установленную скорость движения",
            "1.13. Не принял возможных мер к снижению скорости вплоть до остановки Т.С. при возникновении опасности для движения",
            "1.14. Действие или бездействие кандидата в водители, вызвавшее необходимость вмешательства в процесс управления экзаменационным Т.С. с целью предотвращения ДТП",
            "Б. Средние",
            "2.1. Нарушил правила остановки",
            "2.2. Не подал сигнал световым указателем поворота перед началом движения, перестроением, поворотом (разворотом) или остановкой",
            "2.3. Не выполнил требования информационно-указательных знаков, дорожной разметки (кроме разметки 1.1, 1.3, 1.12)",
            "2.4. Не использовал в установленных случаях аварийную сигнализацию или знак аварийной остановки",
            "2.5. Выехал на перекресток при образовавшемся заторе, создав помеху движению Т.С. в поперечном направлении",
            "В. Мелкие",
            "3.1. Не пристегнул ремень безопасности",
            "3.2. Несвоевременно подал сигнал поворота",
            "3.3. Нарушил правила расположения Т.С. на проезжей части",
            "3.4. Выбрал скорость движения без учета дорожных и метеорологических условий",
            "3.5. Двигался без необходимости со слишком малой скоростью",
            "3.6. Резко затормозил при отсутствии необходимости предотвращения ДТП",
            "3.7. Нарушил правила пользования внешними световыми приборами и звуковыми сигналами",
            "3.8. Допустил иные нарушения ПДД",
            "3.9. Неправильно оценивал дорожную обстановку",
            "3.10. Не пользовался зеркалами заднего вида",
            "3.11. Неуверенно пользовался органами управления Т.С., не обеспечивал плавность движения",
            "3.12. Допустил полную или частичную блокировку колес транспортного средства при торможении",
            "Итого штрафных баллов",
            "Итоговая оценка",
            "Подпись, Фамилия, И.О. экзаменатора",
            "Подпись кандидата в водители"
            };
            // The localization key is the two-digit row, so row 3 looks up "CardPraktik.03" and
            // falls back to the built-in text.
            var str = LocalizationService.Instance.GetValueOrDefault(string.Format("CardPraktik.{0:D2}", row), rows[row]);
            // %y% receives row + 2, so row 3 writes 5. The other placeholders receive the text and
            // the penalty scale.
            s.Append(template.Replace("%y%", (row + 2).ToString()).Replace("%text_col0%", str).Replace("%text_col1%", mistake_scale.ToString()));
        }

        /// <summary>
        /// Expands the three row templates into markup, inserts it into the CardPractik2 resource
        /// at %***%, fills the label placeholders and parses the result into a Grid. Localized
        /// strings go into the markup unescaped, so they must be valid XAML text. The "as" cast
        /// gives null if the parsed root is not a Grid.
        /// </summary>
        protected Grid GetNewCopyGrid2()
        {
            // конструирование таблиц для #2
            string row_template = Properties.Resources.CardPractik2_template_marks_row;
            string sep_template = Properties.Resources.CardPractik2_template_separator;
            string footer_template = Properties.Resources.CardPractik2_template_footer;
            var b = new StringBuilder();
            int i = 0;
            int mistake_scale;
            // Assigning inside the argument sets the scale used by the rows that follow: rows 1–14
            // get 5, rows 16–20 get 3, and rows 22–33 and the footers 34–37 get 1. The loop bounds
            // 15, 21, 34 and 38 match the section positions in new_row's table.
            new_row(b, sep_template, i++, mistake_scale = 5);
            while (i != 15) new_row(b, row_template, i++, mistake_scale);
            new_row(b, sep_template, i++, mistake_scale = 3);
            while (i != 21) new_row(b, row_template, i++, mistake_scale);
            new_row(b, sep_template, i++, mistake_scale = 1);
            while (i != 34) new_row(b, row_template, i++, mistake_scale);
            while (i != 38) new_row(b, footer_template, i++, mistake_scale);
            return System.Windows.Markup.XamlReader.Parse(Properties.Resources.CardPractik2
                .Replace("%***%", b.ToString())
                .Replace("%CardPraktik.CommonErrors%", LocalizationService.Instance.GetValueOrDefault("CardPraktik.CommonErrors","Типичные ошибки"))
                .Replace("%CardPraktik.Scale%", LocalizationService.Instance.GetValueOrDefault("CardPraktik.Scale","Шкала штрафных баллов за ошибку"))
                .Replace("%CardPraktik.Results%", LocalizationService.Instance.GetValueOrDefault("CardPraktik.Results","Отметки экзаменатора"))
                .Replace("%CardPraktik.Date%", LocalizationService.Instance.GetValueOrDefault("CardPraktik.Date","Дата ____________"))
                .Replace("%CardPraktik.RouteN%", LocalizationService.Instance.GetValueOrDefault("CardPraktik.RouteN","Маршрут № _____"))
            ) as System.Windows.Controls.Grid;
        }

        protected Grid GetNewCopyGrid1()
        {
            // StringBuilder.Replace edits the buffer in place and returns the same builder, so the
            // chained calls end with a single ToString passed to XamlReader.Parse.
            var xaml = new System.Text.StringBuilder(NetExam.Properties.Resources.CardPractik1);
            return System.Windows.Markup.XamlReader.Parse(
                xaml.Replace("%CardPraktik1.Date%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.Date","Дата"))
                .Replace("%CardPraktik1.ExerciseNum%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.ExerciseNum","Номера упражнений"))
                .Replace("%CardPraktik1.FinalRating%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.FinalRating","Итоговая  оценка"))
                .Replace("%CardPraktik1.Inspector%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.Inspector","Подпись, фамилия экзаменатора"))
                .Replace("%CardPraktik1.Driver%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.Driver","Подпись кандидата в водители"))
                .Replace("%CardPraktik1.Penalty%",LocalizationService.Instance.GetValueOrDefault("CardPraktik1.Penalty","Штрафные баллы")).ToString()) as System.Windows.Controls.Grid;
        }

        #endregion

        #endregion

        /// <summary>
        /// Closing the window ends the modal ShowDialog call in PrintDialogShow.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Setting Handled cancels the opening, so the layout menu cannot be opened in
        /// single-student mode; it is reachable only when all students are to be printed.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = !chAllStudetns.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Runs after the viewer's template is applied, since the named buttons only exist then.
        /// FindName returns null for a name the template lacks, and the following Content access
        /// would then throw.
        /// </summary>
        private void documentViewer1_Loaded(object sender, RoutedEventArgs e)
        {
            ((Button)docView.Template.FindName("BtnPrint", docView)).Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.Print", "Печать");
            ((Button)docView.Template.FindName("BtnIncrease", docView)).Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.Increase", "Увеличить");
            ((Button)docView.Template.FindName("BtnDecrease", docView)).Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.Decrease", "Уменьшить");
        }
    }
}
