/*
 * Builds print previews for one exam in a WPF dialog: theory exam sheets from a chosen template,
 * an exam protocol, and practical-skill cards. Each is rendered into a new FixedDocument shown in
 * docView. The form is opened only through PrintDialogShow, which constructs it, stores the exam
 * in CurrectExam, preselects a student and shows it modally. Services resolved from the Catel
 * service locator supply each student's ExamArchiveEntry, which feeds the document generators. The
 * "all students" checkbox switches every print routine between the selected student and all
 * students of the exam. Student category and the exam's Metodik value decide whether the
 * control-table card button is enabled.
 */
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Templates;
using Dorleria.Toolkit.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Dorleria.NetExam.Properties;
using LocalizationService = Dorleria.Toolkit.WPF.Localization.LocalizationService;
using Application = System.Windows.Application;

namespace Dorleria.NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для PrintForm.xaml
    /// </summary>
    public partial class PrintForm : WindowBase
    {
        /// <summary>
        /// Сервис отношений к экзамену с курсантом
        /// </summary>
        private readonly IExamStudentService _examStudentService;
        /// <summary>
        /// Used to fetch a student's ExamArchiveEntry for the current exam, and the list of
        /// non-empty exams for the protocol.
        /// </summary>
        private readonly IExamService _examService;
        /// <summary>
        /// Turns an archive entry's VehicleCategory into a category name such as "A" or "B", which
        /// selects the card layout.
        /// </summary>
        private readonly IStudentCategoryService _studentCategoryService;

        /// <summary>
        /// Текущий экзамен
        /// </summary>
        public Exam CurrectExam { get; set; }

        /// <summary>
        /// Re-queried on every read, so each "all students" print loop calls the service again.
        /// Students linked to the exam more than once are reduced by Distinct, then sorted by Name
        /// as written, whereas the combo box sorts by upper-cased name.
        /// </summary>
        public IEnumerable<Student> CurrentExamStudents =>
            _examStudentService
                .GetExamStudentsByExamId(CurrectExam.Id)
                .Select(s => s.Student)
                .Distinct()
                .ToList()
                .OrderBy(s => s.Name);

        /// <summary>
        /// Private so that callers go through PrintDialogShow. The student list comes from the exam
        /// argument, because CurrectExam is only assigned by the caller's object initializer after
        /// this constructor returns.
        /// </summary>
        private PrintForm(Exam exam)
        {
            InitializeComponent();

            txtDateExam.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.DateExam", "Дата экзамена: ");
            txtFio.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.Fio", "ФИО курсанта: ");
            chAllStudents.Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.AllStudetns", "Печатать результаты всех курсантов");
            txGenerateReport1.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.GenerateReport1", "Сформировать экзаменационный лист теоретического экзамена");
            btGenerateReport2.Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.GenerateReport2", "Сформировать протокол экзамена");
            txResultTest.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.ResultTest", "Предпечатный просмотр");

            txtSelectTemplate.Text = LocalizationService.Instance.GetValueOrDefault("PrintForm.TemplateSelectDescription", "Выбрать шаблон экзам. теор. листа. Использовать всегда.");

            // Dictionary insertion order (regulation, user2, user) sets the combo box display
            // order, which differs from the enum's declaration order. Binding the dictionary
            // directly makes each item a KeyValuePair, which GenerateCurrentExamCard casts back to
            // read the key.
            var templates = new Dictionary<e_template_types, string>
            {
                { e_template_types.t_regulation, LocalizationService.Instance.GetValueOrDefault("PrintForm.TemplateRegulation", "Шаблон по действующему адм. регламенту") },
                { e_template_types.t_user2, LocalizationService.Instance.GetValueOrDefault("PrintForm.TemplateUser2", "Шаблон листа теоретического экзамена для Омской области") },
                { e_template_types.t_user, LocalizationService.Instance.GetValueOrDefault("PrintForm.TemplateUser", "Шаблон пользователя") }
            };

            cbTemplate.ItemsSource = templates;
            // No template is preselected and Btn_Print stays disabled until
            // cbTemplates_SelectionChanged sees a valid index. This keeps GenerateCurrentExamCard
            // from reaching its exception path through the print button.
            cbTemplate.SelectedIndex = -1;
            Btn_Print.IsEnabled = false;
            FitToScreen();

            _examStudentService = Catel.IoC.ServiceLocator.Default.ResolveType<IExamStudentService>();
            _examService = Catel.IoC.ServiceLocator.Default.ResolveType<IExamService>();
            _studentCategoryService = Catel.IoC.ServiceLocator.Default.ResolveType<IStudentCategoryService>();

            var students = _examStudentService
                .GetExamStudentsByExamId(exam.Id)
                .Select(s => s.Student)
                .Distinct()
                .ToList();

            // Sorting on the upper-cased name makes the combo order case-insensitive.
            cbStudents.ItemsSource = students.OrderBy(s => s.Name.ToUpper());
            // Both handlers are attached after ItemsSource is set, so filling the list does not
            // run them. They read CurrectExam, which must be set before any selection change.
            cbStudents.SelectionChanged += CurStudentChanged;
            chAllStudents.Click += AllStudentsChanged;
        }

        /// <summary>
        /// When Metodik is 2, the control-table button is left as it is. Otherwise it is enabled if
        /// all students are to be printed, or if the selected student's category is not one of the
        /// A, A1, B1 or M group.
        /// </summary>
        private void AllStudentsChanged(object sender, RoutedEventArgs e)
        {
            if (CurrectExam != null && CurrectExam.Metodik != 2)
            {
                BtnPrintCardPraktikWithControlTable.IsEnabled = chAllStudents.IsChecked == true || !IsCategoryAM();
            }
        }

        /// <summary>
        /// Looks up the archive entry of the student currently selected in cbStudents, not a
        /// passed-in student. It returns true only for the exact category names "A", "A1", "B1" and
        /// "M", the same group that Print_CardPraktik prints with the A card.
        /// </summary>
        private bool IsCategoryAM()
        {
            var archive = _examService.GetExamArchive(CurrectExam, cbStudents.SelectedItem as Student);
            var category = _studentCategoryService.GetStudentCategoryName(archive.VehicleCategory);
            return category == "A" || category == "A1" || category == "B1" || category == "M";
        }

        /// <summary>
        /// Unlike AllStudentsChanged, this ignores the checkbox. For example, with Metodik 1 and
        /// category "B" the button is enabled; with category "M" or Metodik 2 it is disabled.
        /// </summary>
        private void CurStudentChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BtnPrintCardPraktikWithControlTable.IsEnabled = CurrectExam.Metodik != 2 && !IsCategoryAM();
        }

        /// <summary>
        /// Entry point for the dialog. The initializer sets CurrectExam before the student
        /// selection below, so the CurStudentChanged handler that the selection fires already has
        /// an exam. Owner is the main window and ShowInTaskbar is off, so the dialog stays tied to
        /// it.
        /// </summary>
        public static void PrintDialogShow(Exam exam, Student student)
        {
            var printForm = new PrintForm(exam)
            {
                ShowInTaskbar = false,
                gridSettings =
                {
                    DataContext = exam
                },
                CurrectExam = exam,
                Owner = Application.Current.MainWindow
            };
            // Without a given student the first entry in the sorted list is selected. An exam with
            // no students leaves index 0 out of range for an empty list.
            if (student == null)
            {
                printForm.cbStudents.SelectedIndex = 0;
            }
            else
            {
                printForm.cbStudents.SelectedItem = student;
            }
            printForm.ShowDialog();
        }

        /// <summary>
        /// SelectedIndex -1 means no template is chosen; any other index enables printing.
        /// </summary>
        private void cbTemplates_SelectionChanged(object sender, RoutedEventArgs e)
        {
            Btn_Print.IsEnabled = !(cbTemplate.SelectedIndex == -1);
        }

        private void Btn_Print_Click(object sender, RoutedEventArgs e)
        {
            MM_OneCard(sender, e);
        }


        /// <summary>
        /// Every call replaces the viewer's document with a fresh FixedDocument, so the previous
        /// preview is discarded. In all-students mode each student gets one page with a 750×1000
        /// card placed 25 units from the top-left corner. Otherwise a single page is built for the
        /// selected student.
        /// </summary>
        private void MM_OneCard(object sender, RoutedEventArgs e)
        {
            var document = new FixedDocument();
            docView.Document = document;

            if (chAllStudents.IsChecked == true)
            {
                foreach (var student in CurrentExamStudents)
                {
                    var examArchive = _examService.GetExamArchive(CurrectExam, student);

                    var page = new PageContent { HorizontalAlignment = HorizontalAlignment.Stretch };
                    document.Pages.Add(page);
                    page.Child = new FixedPage { HorizontalAlignment = HorizontalAlignment.Stretch };
                    page.Child.Children.Add(GenerateCurrentExamCard(examArchive, width: 750, height: 1000));
                    FixedPage.SetLeft(page.Child.Children[0], 25);
                    FixedPage.SetTop(page.Child.Children[0], 25);
                }
            }
            else
            {
                var student = cbStudents.SelectedItem as Student;
                var examArchive = _examService.GetExamArchive(CurrectExam, student);

                document.Pages.Add(new PageContent { HorizontalAlignment = HorizontalAlignment.Stretch });
                document.Pages[0].Child = new FixedPage { HorizontalAlignment = HorizontalAlignment.Stretch };
                // The page was just created, so Clear leaves it empty either way. The card
                // therefore ends up as child 0, which the SetLeft and SetTop calls below address
                // by index.
                document.Pages[0].Child.Children.Clear();
                document.Pages[0].Child.Children.Add(GenerateCurrentExamCard(examArchive, width: 750, height: 1000));
                FixedPage.SetLeft(document.Pages[0].Child.Children[0], 25);
                FixedPage.SetTop(document.Pages[0].Child.Children[0], 25);
            }
        }

        /// <summary>
        /// Lays out two half-height cards per page. The flag alternates: true opens a new page and
        /// puts the card in slot 0, false adds the card to the same page as child 1. For three
        /// students, students 1 and 2 share page 1 and student 3 starts page 2 alone.
        /// </summary>
        private void MM_TwoCard(object sender, RoutedEventArgs e)
        {
            var document = new FixedDocument();
            docView.Document = document;

            if (chAllStudents.IsChecked == true)
            {
                var flagFirstCard = true;
                // Initial placeholder only; on the first pass flagFirstCard is true, so a real
                // page replaces it before any card is added.
                var page = new PageContent();
                foreach (var student in CurrentExamStudents)
                {
                    var examArchive = _examService.GetExamArchive(CurrectExam, student);

                    if (flagFirstCard)
                    {
                        page = new PageContent { HorizontalAlignment = HorizontalAlignment.Stretch };
                        document.Pages.Add(page);
                        page.Child = new FixedPage { HorizontalAlignment = HorizontalAlignment.Stretch };
                        page.Child.Children.Add(GenerateCurrentExamCard(examArchive, width: 750, height: 500));
                        FixedPage.SetLeft(page.Child.Children[0], 25);
                        FixedPage.SetTop(page.Child.Children[0], 25);
                    }
                    else
                    {
                        page.Child.Children.Add(GenerateCurrentExamCard(examArchive, width: 750, height: 500));
                        FixedPage.SetLeft(page.Child.Children[1], 25);
                        // The second card starts at 25 + 495 = 520. The first card spans 25 to
                        // 525, so the two overlap by 5 units.
                        FixedPage.SetTop(page.Child.Children[1], 25 + 495);
                    }

                    flagFirstCard = !flagFirstCard;
                }
            }
            else
            {
                var student = cbStudents.SelectedItem as Student;
                var examArchive = _examService.GetExamArchive(CurrectExam, student);

                document.Pages.Add(new PageContent { HorizontalAlignment = HorizontalAlignment.Stretch });
                document.Pages[0].Child = new FixedPage { HorizontalAlignment = HorizontalAlignment.Stretch };
                document.Pages[0].Child.Children.Clear();
                // A lone card in this mode is 750 high rather than 500, since it has no second
                // card to share the page with.
                document.Pages[0].Child.Children.Add(GenerateCurrentExamCard(examArchive, width: 750, height: 750));
                FixedPage.SetLeft(document.Pages[0].Child.Children[0], 25);
                FixedPage.SetTop(document.Pages[0].Child.Children[0], 25);
            }
        }

        /// <summary>
        /// The protocol is built from the exam's first archive entry. If the exam has none, the
        /// method returns and leaves the freshly assigned empty document in the viewer.
        /// </summary>
        private void Btn_Print_Protokol_Click(object sender, RoutedEventArgs e)
        {
            var document = new FixedDocument();
            docView.Document = document;

            var examArchive = CurrectExam.ArchiveEntries.FirstOrDefault();
            if (examArchive == null)
            {
                return;
            }


            // Collects the non-empty exams of the same instructor held on the same calendar day as
            // the current exam. Day, month and year are compared separately so the time of day is
            // ignored.
            var generator = new DocumentExamProtocolCard(examArchive, _examService.GetNotEmptyExams().Where(x => x.InstructorId == examArchive.InstructorId && x.Dt.Day == CurrectExam.Dt.Day && x.Dt.Month == CurrectExam.Dt.Month && x.Dt.Year == CurrectExam.Dt.Year).ToList(), CurrectExam);
            generator.AppendToDocument(document);
        }

        /// <summary>
        /// Печать карточки без таблицы контроля, распечатывается в любом случае, даже если в выбранном экзамене не проводилась методика контроля
        /// </summary>
        private void Btn_Print_CardPraktik_WithOutControlTable(object sender, RoutedEventArgs e)
        {
            Print_CardPraktik(false);
        }

        /// <summary>
        /// Печать карточки с таблицей контроля, если в экзамене проводилась методика контроля, то таблица распечатается в любом варианте
        /// </summary>
        private void Btn_Print_CardPraktik_WithControlTable(object sender, RoutedEventArgs e)
        {
            Print_CardPraktik(true);
        }

        /// <summary>
        /// Appends the cards of each processed student to one document, in order. Categories A, A1,
        /// B1 and M get only the A practice card. Every other category gets the BCDE practice card,
        /// then the traffic-control card, and the control table only when PrintControlTable is
        /// true.
        /// </summary>
        private void Print_CardPraktik(bool PrintControlTable)
        {
            var document = new FixedDocument();
            docView.Document = document;
            
            string category; 

            if (chAllStudents.IsChecked == true)
            {
                foreach (var student in CurrentExamStudents)
                {
                    var examArchive = _examService.GetExamArchive(CurrectExam, student);
                    category = _studentCategoryService.GetStudentCategoryName(examArchive.VehicleCategory);
                    
                    if (category == "A" || category == "A1" || category == "B1" || category == "M")
                    {   
                        var generatorA = new DocumentInitialSkillPracticeCardA(examArchive);
                        generatorA.AppendToDocument(document);
                    }
                    else
                    {       
                        var generatorBCDE = new DocumentInitialSkillPracticeCardBCDE(examArchive);
                        generatorBCDE.AppendToDocument(document);

                        var generatorControlCarInTraffic = new DocumentControlCarInTrafficCard(examArchive);
                        generatorControlCarInTraffic.AppendToDocument(document);

                        if (PrintControlTable)
                        {
                            // This generator takes no archive entry, so the control table is built
                            // without student data.
                            var generatorControlTable = new DocumentControlTableInTrafficCard();
                            generatorControlTable.AppendToDocument(document);
                        }
                    }

                }
            }
            else
            {
                var student = cbStudents.SelectedItem as Student;
                var examArchive = _examService.GetExamArchive(CurrectExam, student);
                category = _studentCategoryService.GetStudentCategoryName(examArchive.VehicleCategory);

                if (category == "A" || category == "A1" || category == "B1" || category == "M")
                {
                    var generatorA = new DocumentInitialSkillPracticeCardA(examArchive);
                    generatorA.AppendToDocument(document);
                }
                else
                {
                    var generatorBCDE = new DocumentInitialSkillPracticeCardBCDE(examArchive);
                    generatorBCDE.AppendToDocument(document);

                    var generatorControlCarInTraffic = new DocumentControlCarInTrafficCard(examArchive);
                    generatorControlCarInTraffic.AppendToDocument(document);

                    if (PrintControlTable)
                    {
                        var generatorControlTable = new DocumentControlTableInTrafficCard();
                        generatorControlTable.AppendToDocument(document);
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps the selected template to a generator that builds the card at the requested size.
        /// Regulation and user2 share one class, differing only in isUsingTemplateTwo. With no
        /// selection, or an enum value not handled here, it throws instead of returning an element.
        /// </summary>
        private FrameworkElement GenerateCurrentExamCard(ExamArchiveEntry examArchive, double width, double height)
        {
            if (cbTemplate.SelectedItem != null)
            {
                // The cast works because cbTemplate's ItemsSource is the template dictionary,
                // whose items are KeyValuePair entries.
                var templateType = ((KeyValuePair<e_template_types, string>)cbTemplate.SelectedItem).Key;
                IFrameworkElementGenerator generator = null;
                switch (templateType)
                {
                    case e_template_types.t_regulation:
                        generator = new DocumentExamCardRegulation(examArchive, width, height, isUsingTemplateTwo: false);
                        break;

                    case e_template_types.t_user:
                        generator = new DocumentExamCardUserTemplate(examArchive, width, height);
                        break;

                    case e_template_types.t_user2:
                        generator = new DocumentExamCardRegulation(examArchive, width, height, isUsingTemplateTwo: true);
                        break;
                }
                if (generator != null)
                {
                    return generator.GetFrameworkElement();
                }
            }
            throw new Exception("Unknown template type error");
        }


        /// <summary>
        /// Builds a 3×11 grid. Column 0 holds the row labels and is widened to 160; columns 1 to 10
        /// are cells at least 29.1 wide, and rows are at least 25 high.
        /// </summary>
        protected FrameworkElement GenerateExamCardPractice2Table(ExamArchiveEntry examArchive)
        {
            Grid GeneratedGrid = new Grid();

            while (GeneratedGrid.RowDefinitions.Count < 3)
                GeneratedGrid.RowDefinitions.Add(new RowDefinition() { MinHeight = 25 });

            while (GeneratedGrid.ColumnDefinitions.Count < 11)
                GeneratedGrid.ColumnDefinitions.Add(new ColumnDefinition() { MinWidth = 29.1 });

            // Rows 0 and 1 get two empty bordered cells each in columns 1 through 10, both added
            // to the same cell.
            for (int X = 0; X < 2; X++)
                for (int Y = 1; Y <= 10; Y++)
                {
                    Border BorderEmpty = GenerateUtils.GetNewBorder("");
                    Border Border = GenerateUtils.GetNewBorder("");
                    GeneratedGrid.Children.Add(Border);
                    Grid.SetRow(Border, X);
                    Grid.SetColumn(Border, Y);
                    GeneratedGrid.Children.Add(BorderEmpty);
                    Grid.SetRow(BorderEmpty, X);
                    Grid.SetColumn(BorderEmpty, Y);
                }

            Border BorderExercisesNums = GenerateUtils.GetNewBorder(Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.ExerciseNum", "Номера упражнений"));

            (BorderExercisesNums.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (BorderExercisesNums.Child as TextBlock).FontSize = 14;
            (BorderExercisesNums.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            // No row or column is set, so this label stays at row 0, column 0.
            GeneratedGrid.Children.Add(BorderExercisesNums);

            var BorderExerciseResult = GenerateUtils.GetNewBorder(Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik.Results", "Отметки экзаменатора"));

            (BorderExerciseResult.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (BorderExerciseResult.Child as TextBlock).FontSize = 14;
            (BorderExerciseResult.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            GeneratedGrid.Children.Add(BorderExerciseResult);
            Grid.SetRow(BorderExerciseResult, 1);

            Border BorderDoneOrUndone = GenerateUtils.GetNewBorder(Dorleria.NetExam.Common.Language.Instance.Get("PrintForm.ReportResultDoneOrUndone", "Результат  (сдал /не сдал)"));

            (BorderDoneOrUndone.Child as TextBlock).Margin = new Thickness(5, 5, 5, 5);
            (BorderDoneOrUndone.Child as TextBlock).FontSize = 12;
            (BorderDoneOrUndone.Child as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            GeneratedGrid.Children.Add(BorderDoneOrUndone);
            Grid.SetRow(BorderDoneOrUndone, 2);

            // One empty border spans columns 1 to 10 of row 2, giving a single wide field beside
            // the result label instead of ten cells.
            Border BorderResultDoneOrUndone = GenerateUtils.GetNewBorder("");
            GeneratedGrid.Children.Add(BorderResultDoneOrUndone);
            Grid.SetRow(BorderResultDoneOrUndone, 2);
            Grid.SetColumn(BorderResultDoneOrUndone, 1);
            Grid.SetColumnSpan(BorderResultDoneOrUndone, 10);

            GeneratedGrid.ColumnDefinitions[0].Width = new GridLength(160);
            return GeneratedGrid;
        }
        /// <summary>
        /// The CardPractik1 resource is XAML text whose %key% placeholders are replaced with
        /// localized strings before parsing, so each call yields a new, independent Grid. The "as"
        /// cast returns null if the parsed root element is not a Grid.
        /// </summary>
        protected Grid GetNewCopyGrid1()
        {
            StringBuilder strBuild = new StringBuilder(Properties.Resources.CardPractik1);

            var re = System.Windows.Markup.XamlReader.Parse(strBuild
                .Replace("%CardPraktik1.Date%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.Date", "Дата"))
                .Replace("%CardPraktik1.ExerciseNum%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.ExerciseNum", "Номера упражнений"))
                .Replace("%CardPraktik1.FinalRating%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.FinalRating", "Итоговая  оценка"))
                .Replace("%CardPraktik1.Inspector%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.Inspector", "Подпись, фамилия экзаменатора"))
                .Replace("%CardPraktik1.Driver%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.Driver", "Подпись кандидата в водители"))
                .Replace("%CardPraktik1.Penalty%", Dorleria.NetExam.Common.Language.Instance.Get("CardPraktik1.Penalty", "Штрафные баллы"))
                .ToString()) as Grid;

            return re;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Leaving the event unhandled lets the context menu open as usual.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = false;
        }


        /// <summary>
        /// Localizes the viewer's toolbar by finding the buttons named BtnPrint, BtnIncrease and
        /// BtnDecrease in docView's control template. It relies on the template defining those
        /// names as Buttons.
        /// </summary>
        private void documentViewer1_Loaded(object sender, RoutedEventArgs e)
        {
            (docView.Template.FindName("BtnPrint", docView) as
                System.Windows.Controls.Button).Content = LocalizationService.Instance.GetValueOrDefault("PrintForm.Print",
                    "Печать");

            (docView.Template.FindName("BtnIncrease", docView) as
                    System.Windows.Controls.Button).Content =
                LocalizationService.Instance.GetValueOrDefault("PrintForm.Increase", "Увеличить");

            (docView.Template.FindName("BtnDecrease", docView) as
                    System.Windows.Controls.Button).Content =
                LocalizationService.Instance.GetValueOrDefault("PrintForm.Decrease", "Уменьшить");
        }

        /// <summary>
        /// Values are used as dictionary keys for the template combo box and switched on in
        /// GenerateCurrentExamCard, not matched by position.
        /// </summary>
        public enum e_template_types
        {
            t_regulation,
            t_user,
            t_user2
        }

        /// <summary>
        /// FitToScreen runs again each time the window is activated, in addition to the call in the
        /// constructor.
        /// </summary>
        private void PrintForm_OnActivated(object sender, EventArgs e)
        {
            FitToScreen();
        }
    }
}
