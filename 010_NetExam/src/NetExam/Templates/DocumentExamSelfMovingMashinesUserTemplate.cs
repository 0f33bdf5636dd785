/*
 * Builds printable exam result cards for one student's archive entry, each card a WPF Grid placed
 * on its own page. The constructor resolves the settings manager and then calls GenerateTheoryCard
 * twice: once for three test types together and once for the tractor-driver test type alone. A
 * card is null when the student has no archive entry for any test type in its list, and
 * AppendToDocument adds one page for each card that is not null. GenerateTheoryCard lays out the
 * name rows and the result rows around the table that GenerateTheoryTable fills.
 * GenerateTheoryTable calls AddCategory for each category block and returns the passed and failed
 * category names, each joined with commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;

namespace Dorleria.NetExam.Templates
{
    /// <summary>
    /// All reading of the archive happens in the constructor, so AppendToDocument only places cards
    /// that are already built.
    /// </summary>
    internal class DocumentExamSelfMovingMashinesUserTemplate : IDocumentGenerator
    {
        /// <summary>
        /// Card for the three-test-type list. It is null when none of the student's entries has one
        /// of those test types, and then no page is added for it.
        /// </summary>
        protected FrameworkElement m_allQualificationWithoutTractorDriverTestTypeCard;
        protected FrameworkElement m_tractorDriverQualificationTestTypeCard;

        /// <summary>
        /// Its Exam and StudentId select every record shown on the cards. Other entries of the same
        /// exam for the same student feed the table and the totals.
        /// </summary>
        protected ExamArchiveEntry m_examArchive;
        private readonly IExamSettingsManager m_examSettingsManager;

        /// <summary>
        /// width and height size the root Grid of both cards. m_examArchive must be set before the
        /// GenerateTheoryCard calls, because GenerateTheoryCard reads it to decide whether to
        /// return null.
        /// </summary>
        public DocumentExamSelfMovingMashinesUserTemplate(ExamArchiveEntry examArchive, double width, double height)
        {
            m_examSettingsManager = Catel.IoC.ServiceLocator.Default.ResolveType<IExamSettingsManager>();
            m_examArchive = examArchive;

            m_allQualificationWithoutTractorDriverTestTypeCard = GenerateTheoryCard(width, height, new List<string>
            {
                "Правила дорожного движения",
                "Безопасная эксплуатация самоходных машин",
                "Эксплуатация машин и оборудования по выбранной категории"
            });

            m_tractorDriverQualificationTestTypeCard = GenerateTheoryCard(width, height, new List<string>
            {
                "Эксплуатация машин и оборудования для квалификации тракториста-машиниста",
            });
        }

        /// <summary>
        /// When both cards exist, the combined card's page comes first and the tractor card's page
        /// follows it.
        /// </summary>
        public void AppendToDocument(FixedDocument doc)
        {
            if (m_allQualificationWithoutTractorDriverTestTypeCard != null)
            {
                GenerateUtils.new_page(doc, m_allQualificationWithoutTractorDriverTestTypeCard);
            }
            if (m_tractorDriverQualificationTestTypeCard != null)
            {
                GenerateUtils.new_page(doc, m_tractorDriverQualificationTestTypeCard);
            }
        }

        /// <summary>
        /// Returns null, not an empty grid, when no archive entry of this student in the exam has a
        /// test type named in testTypeList; AppendToDocument relies on that null to skip the page.
        /// Otherwise it fills a fixed layout: the title in row 0, names in rows 1 to 3, a spacer in
        /// row 4, the table in rows 5 to 30, and results and signatures in rows 32 to 35.
        /// </summary>
        public FrameworkElement GenerateTheoryCard(double width, double height, List<string> testTypeList)
        {
            if (!m_examArchive.Exam.ArchiveEntries.Any(ea => ea.StudentId == m_examArchive.StudentId && testTypeList.Contains(ea.TestType.Name)))
            {
                return null;
            }

            var mainGrid = new Grid
            {
                Width = width,
                Height = height
            };

            // The condition <= 36 yields 37 rows, numbered 0 to 36. Each row sizes to its content
            // but never drops below 25 units, so empty rows still keep their space on the page.
            while (mainGrid.RowDefinitions.Count <= 36)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 25 });
            }
            // Twenty-two star columns share the width equally. Most content spans 21 of them,
            // columns 0 to 20.
            while (mainGrid.ColumnDefinitions.Count < 22)
            {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Both cards use the same subtitle, whatever testTypeList holds.
            var categoryName = Language.Instance.Get("", "на получение удостоверения тракториста-машиниста");

            var textBlock = GenerateUtils.GetTextBlock(Language.Instance.Get("", "КВАЛИФИКАЦИОННЫЙ ЭКЗАМЕН") + "\n" + categoryName);
            textBlock.FontSize = 13;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Margin = new Thickness(0, 7, 0, 5);
            textBlock.MaxWidth = 490;
            mainGrid.Children.Add(textBlock);
            // No row is set, so the title stays in row 0 by default.
            Grid.SetColumnSpan(textBlock, 21);

            // GetPanelTitle_Content pairs a label with a value; the child named "content" is
            // looked up so the value can be left-aligned.
            var panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Фамилия:"), m_examArchive.LastName, "");
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).TextAlignment = TextAlignment.Left;
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 1);
            Grid.SetColumnSpan(panel, 21);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Имя:"), m_examArchive.FirstName, "");
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).TextAlignment = TextAlignment.Left;
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 2);
            Grid.SetColumnSpan(panel, 21);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Отчество:"), m_examArchive.MiddleName, "");
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).TextAlignment = TextAlignment.Left;
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 3);
            Grid.SetColumnSpan(panel, 21);

            // A blank text block with a 3-point font acts as a thin spacer in row 4, between the
            // name rows and the table header.
            var rect = GenerateUtils.GetTextBlock("" + "\n");
            rect.FontSize = 3;
            mainGrid.Children.Add(rect);
            Grid.SetColumn(rect, 0);
            Grid.SetRow(rect, 4);
            Grid.SetColumnSpan(panel, 21);

            string resultSuccessed;
            string resultFailed;
            // Fills table rows 5 to 30. The two out strings receive category names joined by ", "
            // and stay empty when no entry has that outcome.
            GenerateTheoryTable(mainGrid, testTypeList, out resultSuccessed, out resultFailed);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Итоговая оценка СДАЛ:"), resultSuccessed, "");
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).TextAlignment = TextAlignment.Left;
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 32);
            Grid.SetColumnSpan(panel, 21);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Итоговая оценка НЕ СДАЛ:"), resultFailed, "");
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).HorizontalAlignment = HorizontalAlignment.Left;
            (GenerateUtils.FindChildByName(panel, "content") as TextBlock).TextAlignment = TextAlignment.Left;
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 33);
            Grid.SetColumnSpan(panel, 21);

            // The empty value leaves blank room for a handwritten signature; the same holds for
            // the candidate row below.
            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Подпись экзаменатора:"), "", "");
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 34);
            Grid.SetColumnSpan(panel, 21);

            panel = GenerateUtils.GetPanelTitle_Content(Language.Instance.Get("", "Подпись кандидата:"), "", "");
            mainGrid.Children.Add(panel);
            Grid.SetColumn(panel, 0);
            Grid.SetRow(panel, 35);
            Grid.SetColumnSpan(panel, 21);
            return mainGrid;
        }

        /// <summary>
        /// Writes the header in rows 5 and 6, then one section for each test type in testTypeList,
        /// each at fixed rows. The three-type card therefore uses rows 7 to 30, while the tractor
        /// card reuses rows 7 to 17.
        /// </summary>
        private void GenerateTheoryTable(Grid mainGrid, List<string> testTypeList, out string resultSuccessed, out string resultFailed)
        {
            Border valueBorder;
            DockPanel valuePanel;

            // Шапка
            valueBorder = GenerateUtils.GetNewBorder("№");
            mainGrid.Children.Add(valueBorder);
            Grid.SetColumn(valueBorder, 0);
            Grid.SetRow(valueBorder, 5);

            valueBorder = GenerateUtils.GetNewBorder("Вопроса");
            mainGrid.Children.Add(valueBorder);
            Grid.SetColumn(valueBorder, 1);
            Grid.SetRow(valueBorder, 5);
            Grid.SetColumnSpan(valueBorder, 20);

            valueBorder = GenerateUtils.GetNewBorder("Билета");
            mainGrid.Children.Add(valueBorder);
            Grid.SetColumn(valueBorder, 0);
            Grid.SetRow(valueBorder, 6);
            // Columns 1 to 20 number the question positions; column 0 of each answer row holds the
            // ticket.
            for (int i = 1; i < 21; i++)
            {
                valueBorder = GenerateUtils.GetNewBorder(string.Format("{0}", i));
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, i);
                Grid.SetRow(valueBorder, 6);
            }

            // ПДД
            if (testTypeList.Contains("Правила дорожного движения"))
            {
                // The label spans columns 0 to 15, and the date cell below takes columns 16 to 20.
                valueBorder = GenerateUtils.GetNewBorder("Правила дорожного движения");
                ((TextBlock)valueBorder.Child).FontWeight = FontWeights.Bold;
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, 0);
                Grid.SetRow(valueBorder, 7);
                Grid.SetColumnSpan(valueBorder, 16);

                valueBorder = GenerateUtils.GetNewBorder("");
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, 16);
                Grid.SetRow(valueBorder, 7);
                Grid.SetColumnSpan(valueBorder, 5);

                var pddExamList = m_examArchive.Exam.ArchiveEntries.Where(ea => ea.StudentId == m_examArchive.StudentId);
                // Only the first matching entry of this student is used. When there is none, the
                // date stays blank and all 21 answer cells are empty.
                var pdd = pddExamList.FirstOrDefault(ea => ea.TestType.Name == "Правила дорожного движения");
                valuePanel = GenerateUtils.GetPanelTitle_Content("Дата:", pdd != null ? pdd.Exam.Dt.ToShortDateString() : "", "");
                valueBorder.Child = valuePanel;

                // Cell 0 gets the ticket label, and cells 1 to 20 get the student's answer to the
                // question at that position, with questions sorted by OriginalNum. For example, at
                // i = 3 the third sorted question shows "-" if its AnswerNumber is empty, and
                // GenerateUtils.Inc of it otherwise.
                for (var i = 0; i < 21; i++)
                {
                    var value = "";
                    if (pdd != null)
                    {
                        if (i > 0)
                        {
                            // The query is rebuilt for every column. When any answers exist, index
                            // i - 1 reaches 19, so at least 20 answers are expected.
                            var examStudents = pdd.Exam.ExamStudents
                                .Where(es => es.StudentId == pdd.StudentId && es.Question.Ticket.TestType == pdd.TestType)
                                .OrderBy(es => es.Question.OriginalNum).ToArray();
                            value = examStudents.Any() ? (String.IsNullOrEmpty(examStudents[i - 1].AnswerNumber) ? "-" : GenerateUtils.Inc(examStudents[i - 1].AnswerNumber)) : "";
                        }
                        else
                        {
                            var examStudent = pdd.Exam.ExamStudents.First(es => es.StudentId == pdd.StudentId && es.Question.Ticket.TestType == pdd.TestType);
                            if (examStudent != null)
                            {
                                // Remove(1, 7) keeps the first character and drops the next seven,
                                // so a ticket name shorter than eight characters throws.
                                value = examStudent.Question.Ticket.Name.Remove(1, 7);
                            }
                        }
                    }

                    valueBorder = GenerateUtils.GetNewBorder(value);
                    mainGrid.Children.Add(valueBorder);
                    Grid.SetColumn(valueBorder, i);
                    Grid.SetRow(valueBorder, 8);
                }
            }

            // Безопасная эксплуатация самоходных машин
            if (testTypeList.Contains("Безопасная эксплуатация самоходных машин"))
            {
                var testTypeName = "Безопасная эксплуатация самоходных машин";

                valueBorder = GenerateUtils.GetNewBorder(testTypeName);
                ((TextBlock)valueBorder.Child).FontWeight = FontWeights.Bold;
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, 0);
                Grid.SetRow(valueBorder, 9);
                Grid.SetColumnSpan(valueBorder, 21);

                // Each AddCategory call takes two rows, a label row and an answer row, so
                // categories B to F occupy rows 10 to 19, with 8 answer cells each.
                AddCategory(mainGrid, testTypeName, "B", 8, 10);
                AddCategory(mainGrid, testTypeName, "C", 8, 12);
                AddCategory(mainGrid, testTypeName, "D", 8, 14);
                AddCategory(mainGrid, testTypeName, "E", 8, 16);
                AddCategory(mainGrid, testTypeName, "F", 8, 18);
            }

            // Эксплуатация машин и оборудования по выбранной категории
            if (testTypeList.Contains("Эксплуатация машин и оборудования по выбранной категории"))
            {
                var testTypeName = "Эксплуатация машин и оборудования по выбранной категории";

                valueBorder = GenerateUtils.GetNewBorder(testTypeName);
                ((TextBlock)valueBorder.Child).FontWeight = FontWeights.Bold;
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, 0);
                Grid.SetRow(valueBorder, 20);
                Grid.SetColumnSpan(valueBorder, 21);

                // Same pattern in rows 21 to 30. Category F has 15 answer cells, while the others
                // have 8.
                AddCategory(mainGrid, testTypeName, "B", 8, 21);
                AddCategory(mainGrid, testTypeName, "C", 8, 23);
                AddCategory(mainGrid, testTypeName, "D", 8, 25);
                AddCategory(mainGrid, testTypeName, "E", 8, 27);
                AddCategory(mainGrid, testTypeName, "F", 15, 29);
            }

            // Эксплуатация машин и оборудования для квалификации тракториста-машиниста
            if (testTypeList.Contains("Эксплуатация машин и оборудования для квалификации тракториста-машиниста"))
            {
                var testTypeName = "Эксплуатация машин и оборудования для квалификации тракториста-машиниста";

                valueBorder = GenerateUtils.GetNewBorder(testTypeName);
                ((TextBlock)valueBorder.Child).FontWeight = FontWeights.Bold;
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, 0);
                Grid.SetRow(valueBorder, 7);
                Grid.SetColumnSpan(valueBorder, 21);

                // Ten answer cells per category, in rows 8 to 17. These rows overlap the
                // road-rules section, and the layout holds only because the tractor card's list
                // contains this test type alone.
                AddCategory(mainGrid, testTypeName, "B", 10, 8);
                AddCategory(mainGrid, testTypeName, "C", 10, 10);
                AddCategory(mainGrid, testTypeName, "D", 10, 12);
                AddCategory(mainGrid, testTypeName, "E", 10, 14);
                AddCategory(mainGrid, testTypeName, "F", 10, 16);
            }

            // Formation of the final grades
            resultSuccessed = "";
            resultFailed = "";
            // Covers only this student's entries for test types on this card, so each card reports
            // its own categories.
            var teachingPoints = m_examArchive.Exam.ArchiveEntries
                .Where(ea => ea.StudentId == m_examArchive.StudentId)
                .Distinct()
                .Where(exam => testTypeList.Contains(exam.TestType.Name));

            foreach (var examArchive in teachingPoints)
            {
                // The category name from the settings is the default label. A test type linked to
                // more than one ticket category instead takes the label of the entry's
                // VehicleCategory, from the first StudentCategories pair with that key.
                var categoryName = m_examSettingsManager.GetSettingsByTestTypeId(examArchive.TestType.Id).CategoryName;

                if (examArchive.TestType.TestTypesToTicketCategoriesLinks.Count > 1)
                    categoryName = Database.StudentCategories.First(e => e.Key == examArchive.VehicleCategory).Value;

                if (examArchive.ExamResult)
                {
                    // Any() on the string is true once something has been appended, so ", " goes
                    // only between names: passing B and then C gives "B, C".
                    if (resultSuccessed.Any())
                        resultSuccessed += ", ";
                    resultSuccessed += categoryName;
                }
                else
                {
                    if (resultFailed.Any())
                        resultFailed += ", ";
                    resultFailed += categoryName;
                }
            }
        }

        /// <summary>
        /// Draws a two-row block. Row holds the category label (columns 0 to 15) and a date cell
        /// (columns 16 to 20). Row + 1 holds the ticket in column 0, then answerColumnsCount answer
        /// cells, then grey filler up to column 20. With 8, answers fill columns 1 to 8 and columns
        /// 9 to 20 are grey; with 15, answers fill 1 to 15 and 16 to 20 are grey.
        /// </summary>
        private void AddCategory(Grid mainGrid, string testTypeName, string categoryName, int answerColumnsCount, int row)
        {
            Border valueBorder;
            DockPanel valuePanel;
            // Only carries the cell text from step to step; each cell gets a fresh border from
            // GetNewBorder.
            var valueTextBlock = new TextBlock();

            valueBorder = GenerateUtils.GetNewBorder(string.Format("Категория «{0}»", categoryName));
            mainGrid.Children.Add(valueBorder);
            Grid.SetColumn(valueBorder, 0);
            Grid.SetRow(valueBorder, row);
            Grid.SetColumnSpan(valueBorder, 16);

            valueBorder = GenerateUtils.GetNewBorder("");
            mainGrid.Children.Add(valueBorder);
            Grid.SetColumn(valueBorder, 16);
            Grid.SetRow(valueBorder, row);
            Grid.SetColumnSpan(valueBorder, 5);

            var examArchiveList = m_examArchive.Exam.ArchiveEntries.Where(ea => ea.StudentId == m_examArchive.StudentId);
            // The first entry of the student for this test type, whatever its category.
            var examArchive = examArchiveList.FirstOrDefault(ea => ea.TestType.Name == testTypeName);
            var testTypeDt = "";
            if (examArchive != null)
            {
                // The date appears only when the test type links to a ticket category with this
                // name and the student's own category maps to the same name. Blocks for other
                // categories keep an empty date.
                if (examArchive.TestType.TestTypesToTicketCategoriesLinks.Select(t => t.TicketCategory).FirstOrDefault(tt => tt.Name == categoryName) != null
                    && Database.StudentCategories[examArchive.Student.CategoryType] == categoryName)
                {
                    testTypeDt = examArchive.Exam.Dt.ToShortDateString();
                }
            }
            valuePanel = GenerateUtils.GetPanelTitle_Content("Дата:", testTypeDt, "");
            valueBorder.Child = valuePanel;

            var columnCount = answerColumnsCount + 1;

            for (int i = 0; i < columnCount; i++)
            {
                valueTextBlock.Text = "";
                if (examArchive != null)
                {
                    // Answers are filled only in the block matching the student's category; other
                    // blocks still get their cells, left blank.
                    if (Database.StudentCategories[examArchive.Student.CategoryType] == categoryName)
                    {
                        if (i > 0)
                        {
                            var examStudents = examArchive.Exam.ExamStudents
                                .Where(es => es.StudentId == examArchive.StudentId && es.Question.Ticket.TestType == examArchive.TestType)
                                .OrderBy(o => o.Question.OriginalNum).ToArray();
                            // Index i - 1 runs up to answerColumnsCount - 1, so the student needs
                            // at least that many answers for this test type in the exam.
                            valueTextBlock.Text = String.IsNullOrEmpty(examStudents[i - 1].AnswerNumber) ? "-" : GenerateUtils.Inc(examStudents[i - 1].AnswerNumber);
                        }
                        else
                        {
                            valueTextBlock.Text = examArchive.Exam.ExamStudents.First(es => es.StudentId == examArchive.StudentId && es.Question.Ticket.TestType == examArchive.TestType)
                                .Question.Ticket.Name.Remove(1, 7);
                        }
                    }
                }
                valueBorder = GenerateUtils.GetNewBorder(valueTextBlock.Text);
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, i);
                Grid.SetRow(valueBorder, row + 1);
            }

            // Grey cells mark question positions that this category's block does not use.
            for (int i = columnCount; i < 21; i++)
            {
                valueBorder = GenerateUtils.GetNewBorder("");
                valueBorder.Background = new SolidColorBrush(Colors.Gainsboro);
                mainGrid.Children.Add(valueBorder);
                Grid.SetColumn(valueBorder, i);
                Grid.SetRow(valueBorder, row + 1);
            }
        }
    }
}
