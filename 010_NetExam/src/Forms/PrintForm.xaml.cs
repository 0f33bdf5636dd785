/*
 * Runs a modal print-preview dialog for one exam. The static PrintDialogShow builds the window,
 * fills the candidate combo box from the exam's archive list and preselects a candidate. Each
 * button handler then builds a fresh FixedDocument and shows it in docView. A handler prints for
 * the selected candidate or, when chAllStudents is checked, loops over every candidate re-read
 * from ExamService. CurrentExam is the state all generators read, so PrintDialogShow sets it
 * before the window is shown. The document type is chosen by IsDopog or by the candidate's
 * category, and the control-table button's enabled state is refreshed by hand whenever the
 * selection changes.
 */
using Common;
using NetExam.DataAccess.DB.Entities;
using NetExam.Service;
using NetExam.Template;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для PrintForm.xaml
    /// </summary>

    public partial class PrintForm
    {
        /// <summary>
        /// конструктор класса.
        /// </summary>
        private PrintForm()
        {
            // InitializeComponent must run first, because the named controls below do not exist
            // before it. Each label is then looked up in Language by key, with Russian text passed
            // as the second argument.
            InitializeComponent();
            txtDateExam.Text = Language.Instance.Get("PrintForm.DateExam", "Дата экзамена: ");
            txtFio.Text = Language.Instance.Get("PrintForm.Fio", "ФИО кандидата: ");
            chAllStudents.Content = Language.Instance.Get("PrintForm.AllStudetns", "Печатать результаты всех кандидатов");
            txGenerateReport1.Text = Language.Instance.Get("PrintForm.GenerateReport1", "Сформировать экзаменационный лист теоретического экзамена");
            btGenerateReport2.Content = Language.Instance.Get("PrintForm.GenerateReport2", "Сформировать протокол экзамена");
            txResultTest.Text = Language.Instance.Get("PrintForm.ResultTest", "Результаты тестирования кандидатов");
        }
        /// <summary>
        /// Set only by PrintDialogShow. Every print handler reads it. IsControlTableEnabled returns
        /// false while it is null.
        /// </summary>
        public NetExam.DataAccess.DB.Entities.Exam CurrentExam { get; set; }

        /// <summary>
        /// Показ диалога печати результатов экзамена.
        /// </summary>
        /// <param name="exam">Экзамен.</param>
        /// <param name="student">Кандидат, выбираемый по умолчанию.</param>
        public static void PrintDialogShow(NetExam.DataAccess.DB.Entities.Exam exam, Student student)
        {
            // Owning the dialog by the main window keeps it above that window. The combo box list
            // is loaded once here, while CurrentExamStudents queries the service again on each
            // read.
            PrintForm dlg = new PrintForm
            {
                ShowInTaskbar = false,
                gridSettings = { DataContext = exam },
                CurrentExam = exam,
                Owner = Application.Current.MainWindow,
                cbStudents =
                {
                    ItemsSource = ExamService.GetExamArchiveStudentList(exam, null)
                }
            };

            // With no candidate given, the first entry of the list is preselected.
            if(student is null)
            {
                dlg.cbStudents.SelectedIndex = 0;
            }
            else
            {
                dlg.cbStudents.SelectedItem = student;
            }

            // Refreshes the button's IsEnabled binding by hand so that it reflects the preselected
            // candidate before the dialog appears.
            UpdateButtonEnabled(dlg.BtnPrintCardPraktikWithControlTable);

            // Blocks until the user closes the dialog.
            dlg.ShowDialog();
        }

        /// <summary>
        /// Calls ExamService on every read, so the all-candidates loops and checks use a fresh
        /// list, not the combo box items.
        /// </summary>
        public IList<Student> CurrentExamStudents => ExamService.GetExamArchiveStudentList(CurrentExam, null);

        /// <summary>
        /// Обработчик кнопки напечатать результаты текущего Этзамена (по одному кандидату).
        /// </summary>
        /// <param name="sender">Объект, порождающий событие.</param>
        /// <param name="e">Передавемые данные.</param>
        private void MM_OneCard(object sender, RoutedEventArgs e)
        {
            // A new document is built and assigned on every click, which replaces whatever the
            // viewer showed before.
            var xpsdoc = new FixedDocument();
            docView.Document = xpsdoc;

            IDocumentExamProtocolCard cardPainter;
            // IsDopog picks the DOPOG card painter. Any other value of metodik uses the Pdd
            // painter.
            if (!IsDopog())
            {
                cardPainter = new DocumentExamProtocolCardPdd(CurrentExam);
            }
            else
            {
                cardPainter = new DocumentExamProtocolCardDOPOG(CurrentExam);
            }

            if (chAllStudents.IsChecked == true)
            {
                foreach (var student in CurrentExamStudents)
                {
                    // Each candidate gets a page of its own. The card is drawn 750 by 1000 and
                    // placed at 25,25, so it spans 25 to 775 horizontally and 25 to 1025
                    // vertically.
                    var pageContent = new PageContent
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };
                    xpsdoc.Pages.Add(pageContent);
                    pageContent.Child = new FixedPage
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    };
                    pageContent.Child.Children.Add(cardPainter.GenerateExamCard(student, 750, 1000));
                    FixedPage.SetLeft(pageContent.Child.Children[0], 25);
                    FixedPage.SetTop(pageContent.Child.Children[0], 25);
                }
            }
            else
            {
                // Single-candidate path: one page holding the card of the candidate selected in
                // the combo box.
                xpsdoc.Pages.Add(new PageContent
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                });
                xpsdoc.Pages[0].Child = new FixedPage
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                xpsdoc.Pages[0].Child.Children.Clear();
                // If nothing is selected, the as-cast yields null, and that null is handed to the
                // painter.
                xpsdoc.Pages[0].Child.Children.Add(cardPainter.GenerateExamCard(cbStudents.SelectedItem as Student, 750, 1000));
                FixedPage.SetLeft(xpsdoc.Pages[0].Child.Children[0], 25);
                FixedPage.SetTop(xpsdoc.Pages[0].Child.Children[0], 25);
            }
        }

        /// <summary>
        /// Обработчик пункта меню напечатать протокол Этзамена.
        /// </summary>
        /// <param name="sender">Объект, порождающий событие.</param>
        /// <param name="e">Передавемые данные.</param>
        private void Btn_Print_Protocol_Click(object sender, RoutedEventArgs e)
        {
            var xpsdoc = new FixedDocument();
            docView.Document = xpsdoc;


            // Both protocol generators receive a one-element exam list holding CurrentExam. The
            // Pdd one also gets the exam's first archive entry, which is null when ExamArchives is
            // empty.
            IDocumentGenerator pdd;
            if (!IsDopog())
            {
                pdd = new DocumentExamProtocolCardPdd(CurrentExam.ExamArchives.FirstOrDefault(), new List<Exam> { CurrentExam }, CurrentExam);
            }
            else
            {
                pdd = new DocumentExamProtocolCardDOPOG(new List<Exam> { CurrentExam }, CurrentExam);
            }

            // The generator adds its own pages to the document already shown in docView.
            pdd.AppendToDocument(xpsdoc);
        }


        /// <summary>
        /// Создание объекта преставления текста на экзаменационном листе.
        /// </summary>
        /// <param name="str">Текст.</param>
        /// <returns>Объект представления текста.</returns>
        public TextBlock GetTextBlock(string str)
        {
            // Centered, wrapping text. GenerateCardPraktik uses it for the title and subtitle
            // rows.
            return new TextBlock
            {
                Text = str,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Добавление к каждому элементу массива строк числа 1.
        /// </summary>
        /// <param name="str">Исходная строка.</param>
        /// <returns></returns>
        public string Inc(string str)
        {
            // Splits on commas, parses each piece, adds one and joins back. For example "0,4,9"
            // gives "1,5,10". Any piece that is not an integer, including the single empty piece
            // from an empty string, makes int.Parse throw.
            return string.Join(",", str.Split(',').ToList().Select(s => (int.Parse(s) + 1).ToString()).ToArray());
        }

        /// <summary>
        /// True only for metodik 2, 3, 4 or 5. It dereferences CurrentExam, so
        /// IsControlTableEnabled tests for null before calling it.
        /// </summary>
        private bool IsDopog() => CurrentExam.metodik == 2 || CurrentExam.metodik == 3 || CurrentExam.metodik == 4 || CurrentExam.metodik == 5;

        /// <summary>
        /// False when there is no exam or the exam is DOPOG. When all candidates are checked, it is
        /// true if any one of them has a control table. Otherwise only the selected candidate
        /// counts.
        /// </summary>
        public bool IsControlTableEnabled
        {
            get
            {
                if (CurrentExam is null || IsDopog())
                {
                    return false;
                }

                if (chAllStudents.IsChecked == true)
                {
                    return CurrentExamStudents.Any(HasControlTable);
                }

                var student = cbStudents.SelectedItem as Student;
                return HasControlTable(student);
            }
        }

        /// <summary>
        /// Appends one filled copy of template to s, for row index row of the mistakes table. The
        /// row caption comes from lngNames and the penalty value from mistake_scale.
        /// </summary>
        protected void new_row(StringBuilder s, string template, int row, int mistake_scale)
        {
            // 38 captions indexed 0 to 37. Index 0 is the first section heading and 1 to 14 its
            // items. 15 is the second heading and 16 to 20 its items. 21 is the third heading and
            // 22 to 33 its items. 34 to 37 are the total, final mark and two signature lines.
            var lngNames = new[] {
            "А. Грубые",
            @"1.1. Не уступил дорогу (создал помеху) ТС, имеющим преимущество",
            @"1.2. Не уступил дорогу (создал помеху) пешеходам, имеющим преимущество",
            @"1.3. Выехал на полосу встречного движения (кроме разрешенных случаев) или на трамвайные пути встречного направления",
            @"1.4. Проехал на запрещающий сигнал светофора или регулировщика",
            @"1.5. Не выполнил требования знаков приоритета, запрещающих и предписывающих знаков, дорожной разметки 1.1, 1.3",
            @"1.6. Пересек стоп-линию (разметка 1.12) при остановке при наличии знака 2.5 или запрещающем сигнале светофора (регулировщика)",
            @"1.7. Нарушил правила выполнения обгона",
            @"1.8. Нарушил правила выполнения поворота",
            @"1.9. Нарушил правила выполнения разворота",
            @"1.10. Нарушил правила движения задним ходом",
            @"1.11. Нарушил правила проезда железнодорожных переездов",
            @"1.12. Превысил установленную скорость движения",
            @"1.13. Не принял возможных мер к снижению скорости вплоть до остановки Т.С. при возникновении опасности для движения",
            @"1.14. Действие или бездействие кандидата в водители, вызвавшее необходимость вмешательства в процесс управления экзаменационным Т.С. с целью предотвращения ДТП",
            "Б. Средние",
            @"2.1. Нарушил правила остановки",
            @"2.2. Не подал сигнал световым указателем поворота перед началом движения, перестроением, поворотом (разворотом) или остановкой",
            @"2.3. Не выполнил требования информационно-указательных знаков, дорожной разметки (кроме разметки 1.1, 1.3, 1.12)",
            @"2.4. Не использовал в установленных случаях аварийную сигнализацию или знак аварийной остановки",
            @"2.5. Выехал на перекресток при образовавшемся заторе, создав помеху движению Т.С. в поперечном направлении",
            "В. Мелкие",
            @"3.1. Не пристегнул ремень безопасности",
            @"3.2. Несвоевременно подал сигнал поворота",
            @"3.3. Нарушил правила расположения Т.С. на проезжей части",
            @"3.4. Выбрал скорость движения без учета дорожных и метеорологических условий",
            @"3.5. Двигался без необходимости со слишком малой скоростью",
            @"3.6. Резко затормозил при отсутствии необходимости предотвращения ДТП",
            @"3.7. Нарушил правила пользования внешними световыми приборами и звуковыми сигналами",
            @"3.8. Допустил иные нарушения ПДД",
            @"3.9. Неправильно оценивал дорожную обстановку",
            @"3.10. Не пользовался зеркалами заднего вида",
            @"3.11. Неуверенно пользовался органами управления Т.С., не обеспечивал плавность движения",
            @"3.12. Допустил полную или частичную блокировку колес транспортного средства при торможении",
            @"Итого штрафных баллов",
            @"Итоговая оценка",
            @"Подпись, Фамилия, И.О. экзаменатора",
            @"Подпись кандидата в водители"
        };
            // The localization key is the row number padded to two digits, e.g. row 7 gives
            // "CardPraktik.07". The array caption is passed as the fallback text.
            var name = Language.Instance.Get(string.Format("CardPraktik.{0:D2}", row), lngNames[row]);

            // %y% gets row + 2, so row 0 lands on 2 and row 37 on 39. The caption goes into
            // %text_col0% and the penalty into %text_col1%.
            s.Append(template.Replace("%y%", (row + 2).ToString())
                             .Replace("%text_col0%", name)
                             .Replace("%text_col1%", mistake_scale.ToString())
                             );
        }

        /// <summary>
        /// Builds the rows of the second-stage card into markup, then parses the CardPractik2
        /// resource with those rows and localized labels inserted. The inserted texts go into the
        /// XAML verbatim, so they must be valid as XAML text. If the parsed root is not a Grid, the
        /// as-cast returns null.
        /// </summary>
        protected Grid GetNewCopyGrid2()
        {
            string row_template = Properties.Resources.CardPractik2_template_marks_row;
            string separator = Properties.Resources.CardPractik2_template_separator;
            string footer = Properties.Resources.CardPractik2_template_footer;
            var marks_labels = new StringBuilder();
            int i = 0;
            // The sequence of i values must line up with the lngNames indices. Each section starts
            // with a separator row carrying that section's penalty. Rows 0 to 14 use 5.
            new_row(marks_labels, separator, i++, 5);
            while (i != 15)
            {
                // The loops stop on exact equality, so each bound must be reached by single
                // increments from the value before it.
                new_row(marks_labels, row_template, i++, 5);
            }

            // Rows 15 to 20 use penalty 3.
            new_row(marks_labels, separator, i++, 3);
            while (i != 21)
            {
                new_row(marks_labels, row_template, i++, 3);
            }

            // Rows 21 to 33 use penalty 1.
            new_row(marks_labels, separator, i++, 1);
            while (i != 34)
            {
                new_row(marks_labels, row_template, i++, 1);
            }
            // Rows 34 to 37 use the footer template. i ends at 38, one past the last caption.
            while (i != 38)
            {
                new_row(marks_labels, footer, i++, 1);
            }

            // The generated rows replace the %***% marker in the resource. Each remaining marker
            // is replaced by its localized label.
            return XamlReader.Parse(Properties.Resources.CardPractik2.Replace("%***%", marks_labels.ToString())
                .Replace("%CardPraktik.CommonErrors%", Language.Instance.Get("CardPraktik.CommonErrors", "Типичные ошибки"))
                .Replace("%CardPraktik.Scale%", Language.Instance.Get("CardPraktik.Scale", "Шкала штрафных баллов за ошибку"))
                .Replace("%CardPraktik.Results%", Language.Instance.Get("CardPraktik.Results", "Отметки экзаменатора"))
                .Replace("%CardPraktik.Date%", Language.Instance.Get("CardPraktik.Date", "Дата ____________"))
                .Replace("%CardPraktik.RouteN%", Language.Instance.Get("CardPraktik.RouteN", "Маршрут № _____"))
            ) as System.Windows.Controls.Grid;
        }


        /// <summary>
        /// Parses the CardPractik1 resource into the first-stage card grid after swapping its
        /// placeholder markers for localized labels. It also returns null through the as-cast if
        /// the root is not a Grid.
        /// </summary>
        protected Grid GetNewCopyGrid1()
        {
            var result = new StringBuilder(NetExam.Properties.Resources.CardPractik1);

            return XamlReader.Parse(result.Replace("%CardPraktik1.Date%", Language.Instance.Get("CardPraktik1.Date", "Дата"))
                .Replace("%CardPraktik1.ExerciseNum%", Language.Instance.Get("CardPraktik1.ExerciseNum", "Номера упражнений"))
                .Replace("%CardPraktik1.FinalRating%", Language.Instance.Get("CardPraktik1.FinalRating", "Итоговая  оценка"))
                .Replace("%CardPraktik1.Inspector%", Language.Instance.Get("CardPraktik1.Inspector", "Подпись, фамилия экзаменатора"))
                .Replace("%CardPraktik1.Driver%", Language.Instance.Get("CardPraktik1.Driver", "Подпись кандидата в водители"))
                .Replace("%CardPraktik1.Penalty%", Language.Instance.Get("CardPraktik1.Penalty", "Штрафные баллы"))
                                     .ToString()) as System.Windows.Controls.Grid;
        }

        /// <summary>
        /// Формирование экзаменационного листа 1 или 2 этапа практического экзамена.
        /// </summary>
        /// <param name="student">Студент.</param>
        /// <param name="page">Карточка - 1 или 2 этапа.</param>
        /// <returns>Объект карточки для печати.</returns>
        protected FrameworkElement GenerateCardPraktik(Student student, int page)
        {
            // The card is 750 wide, matching the width used for cards in MM_OneCard. Seven
            // auto-height rows are created. Row 4 gets no content, so it takes no height.
            Grid grid = new Grid
            {
                Width = 750
            };
            while (grid.RowDefinitions.Count < 7) //создаётся 7 строк в сетке.
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            TextBlock tb = GetTextBlock(Language.Instance.Get("PrintForm.ReportPraktikTitle", "ЭКЗАМЕНАЦИОННЫЙ ЛИСТ"));
            tb.FontSize = 20;
            grid.Children.Add(tb);
            Grid.SetRow(tb, 0);


            // The subtitle key ends in the page number, e.g. "PrintForm.ReportPraktikSubtitle1".
            // The fallback reads first stage only for page 1; any other page value reads second
            // stage.
            tb = GetTextBlock(Language.Instance.Get("PrintForm.ReportPraktikSubtitle" + page.ToString(), (page == 1 ? "ПЕРВЫЙ" : "ВТОРОЙ") + " ЭТАП ПРАКТИЧЕСКОГО ЭКЗАМЕНА"));
            tb.FontSize = 15;
            tb.VerticalAlignment = VerticalAlignment.Top;
            tb.Margin = new Thickness(0, 5, 0, 15);
            grid.Children.Add(tb);
            Grid.SetRow(tb, 1);

            // Page 1 takes the first-stage table. Any other page takes the mistakes table, placed
            // in the last row below the header fields.
            Grid grid1 = ((page == 1) ? GetNewCopyGrid1() : GetNewCopyGrid2());
            grid1.Margin = new Thickness(0, 25, 0, 0);
            grid.Children.Add(grid1);
            Grid.SetRow(grid1, 6);

            StackPanel p;
            p = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            grid.Children.Add(p);
            Grid.SetRow(p, 2);
            p.Children.Add(new TextBlock { Text = Language.Instance.Get("PrintForm.ReportPraktikCategory", "Категория ТС") });

            // Each value is wrapped in a Border with only a bottom edge, which draws it on an
            // underline. The category comes from the student record through StudentCategories.
            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock { Text = DB.Database.StudentCategories[student.category_type] },

            });


            p.Children.Add(new TextBlock { Text = Language.Instance.Get("PrintForm.ReportPraktikPersonalNumber", " Личный номер заявителя ") });
            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock { Text = string.IsNullOrEmpty(student.card_number) ? "          " : student.card_number },
            });


            p = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            grid.Children.Add(p);
            Grid.SetRow(p, 3);
            p.Children.Add(new TextBlock
            {
                Text = Language.Instance.Get("PrintForm.ReportPraktikFio", "ФИО  ")
            });
            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock
                {
                    Text = student.lastName,
                    MaxWidth = 550,
                    TextWrapping = TextWrapping.Wrap
                },
            });


            p.Children.Add(new TextBlock { Text = Language.Instance.Get("PrintForm.ReportPraktikBirhday", "  Дата рождения  ") });
            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock
                {
                    Text = (student.birthday == null) ? "          " : student.birthday.Value.ToShortDateString()
                },
            });

            p = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            grid.Children.Add(p);
            Grid.SetRow(p, 5);
            p.Children.Add(new TextBlock { Text = Language.Instance.Get("PrintForm.ReportPraktikDateExam", "Дата экзамена ") });

            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock
                {
                    Text = CurrentExam.dt.ToShortDateString()
                },
            });

            p.Children.Add(new TextBlock
            {
                Text = Language.Instance.Get("PrintForm.ReportPraktikWay", "  Маршрут №")
            });
            // The route number is always printed blank, as an underlined gap.
            p.Children.Add(new Border
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = new TextBlock
                {
                    Text = "          "
                },
            });

            return grid;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window returns control to the ShowDialog call in PrintDialogShow.
            Close();
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the context menu from opening. It opens only while
            // all candidates are checked.
            e.Handled = (chAllStudents.IsChecked != true);
        }

        /// <summary>
        /// The viewer's print and zoom buttons are template parts, so they are found by name in
        /// docView's template once it has loaded.
        /// </summary>
        private void documentViewer1_Loaded(object sender, RoutedEventArgs e)
        {

            ((Button)docView.Template.FindName("BtnPrint", docView)).Content = Language.Instance.Get("PrintForm.Print", "Печать");
            ((Button)docView.Template.FindName("BtnIncrease", docView)).Content = Language.Instance.Get("PrintForm.Increase", "Увеличить");
            ((Button)docView.Template.FindName("BtnDecrease", docView)).Content = Language.Instance.Get("PrintForm.Decrease", "Уменьшить");
        }

        private void Btn_Print_CardPraktik_WithOutControlTable(object sender, RoutedEventArgs e)
        {
            Print_CardPraktik(false);
        }

        private void Btn_Print_CardPraktik_WithControlTable(object sender, RoutedEventArgs e)
        {
            // Refreshes the button's IsEnabled multibinding before printing, so the state follows
            // the current selection.
            BindingOperations.GetMultiBindingExpression(BtnPrintCardPraktikWithControlTable, UIElement.IsEnabledProperty)?.UpdateTarget();

            Print_CardPraktik(true);
        }

        private void Print_CardPraktik(bool PrintControlTable)
        {
            // The all-candidates and single-candidate branches below produce the same pages. They
            // differ only in where the candidates come from.
            var xpsdoc = new FixedDocument();
            docView.Document = xpsdoc;
            if (chAllStudents.IsChecked == true)
            {
                foreach (var student in CurrentExamStudents)
                {
                    // The category is taken from the candidate's archive record for this exam.
                    var examArchive = ExamService.GetExamArchive(CurrentExam, student);
                    var studentCategory = DB.Database.StudentCategories[examArchive.Category];

                    // Categories A, A1, B1 and M get a single combined card. Every other category
                    // gets the first-stage card followed by the traffic card.
                    if (studentCategory == "A" || studentCategory == "A1" || studentCategory == "B1" || studentCategory == "M")
                    {
                        var pdd= new DocumentInitialSkillPracticeCardA(examArchive);
                        pdd.AppendToDocument(xpsdoc);
                    }
                    else
                    {
                        var page1 = new DocumentInitialSkillPracticeCardBcde(examArchive);
                        var page2 = new DocumentControlCarInTrafficCard(examArchive);
                        page1.AppendToDocument(xpsdoc);
                        page2.AppendToDocument(xpsdoc);

                        // When requested, the control table is appended after that candidate's two
                        // cards. It is built without any archive data.
                        if (PrintControlTable)
                        {
                            var controlTableOverview = new DocumentControlTableInTrafficCard();
                            controlTableOverview.AppendToDocument(xpsdoc);
                        }
                    }
                }
            }
            else
            {
                // Single-candidate path, driven by the combo box selection.
                var student = cbStudents.SelectedItem as Student;
                var examArchive = ExamService.GetExamArchive(CurrentExam, student);
                var studentCategory = DB.Database.StudentCategories[examArchive.Category];

                if (studentCategory == "A" || studentCategory == "A1" || studentCategory == "B1" || studentCategory == "M")
                {
                    var pdd = new DocumentInitialSkillPracticeCardA(examArchive);
                    pdd.AppendToDocument(xpsdoc);
                }
                else
                {
                    var page1 = new DocumentInitialSkillPracticeCardBcde(examArchive);
                    var page2 = new DocumentControlCarInTrafficCard(examArchive);
                    page1.AppendToDocument(xpsdoc);
                    page2.AppendToDocument(xpsdoc);

                    if (PrintControlTable)
                    {
                        var controlTableOverview = new DocumentControlTableInTrafficCard();
                        controlTableOverview.AppendToDocument(xpsdoc);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same archive category lookup as Print_CardPraktik. Returns true for every
        /// category except the two values compared below.
        /// </summary>
        private bool HasControlTable(Student student)
        {
            var examArchive = ExamService.GetExamArchive(CurrentExam, student);
            var studentCategory = DB.Database.StudentCategories[examArchive.Category];
            return studentCategory != "A" && studentCategory != "М";
        }

        /// <summary>
        /// GetBindingExpression finds only a plain binding on IsEnabled. When there is none, exp is
        /// null and nothing is refreshed.
        /// </summary>
        private static void UpdateButtonEnabled(Button button)
        {
            var exp = BindingOperations.GetBindingExpression(button, UIElement.IsEnabledProperty);
            exp?.UpdateTarget();
        }

        private void Students_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes and the all-candidates checkbox both affect IsControlTableEnabled,
            // so both re-read the button's binding.
            UpdateButtonEnabled(BtnPrintCardPraktikWithControlTable);
        }

        private void AllStudents_OnClick(object sender, RoutedEventArgs e)
        {
            UpdateButtonEnabled(BtnPrintCardPraktikWithControlTable);
        }
    }
}
