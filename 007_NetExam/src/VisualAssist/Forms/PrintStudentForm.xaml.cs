/*
 * Shows a modal window in which the current instructor picks one of the supplied students and one
 * of that student's exams. The window then displays a per-student result report and exports it.
 * PrintDialogShow creates the window and calls Initialize, which fills the student list. Each
 * student selection refills the exam list, and any change of either selection clears the shown
 * report and disables export. The report button builds a MultiTableStudentReport, shows it and
 * keeps it in the report field. The Excel and RTF writers read their tables from that field. The
 * export button builds a PDF separately through MultiTablePdfBuilderService from the current
 * selections, writes it to the temp folder and opens it.
 */
using NetExam.Reports;
using NetExam.Reports.MultiTable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Dorleria.Toolkit.WPF.Dialogs;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit.WPF.Localization;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.RtfRendering;
using Paragraph = MigraDoc.DocumentObjectModel.Paragraph;
using Table = MigraDoc.DocumentObjectModel.Tables.Table;
using MigraDoc.DocumentObjectModel.Visitors;
using MigraDoc.Rendering;
using Dorleria.NetExam.Infrastructure.Extensions;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Dorleria.NetExam.Shared;
using Dorleria.NetExam.Shared.DesignInteraction;
using Microsoft.Office.Interop.Excel;
using Microsoft.Practices.Unity;
using Application = System.Windows.Application;
using Style = Microsoft.Office.Interop.Excel.Style;
using Window = System.Windows.Window;
using Orientation = MigraDoc.DocumentObjectModel.Orientation;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для PrintStudentForm.xaml
    /// </summary>
    public partial class PrintStudentForm : Window
    {
        #region Field
        /// <summary>
        /// Temp-folder path of the most recently written PDF; it is reassigned on each PDF export.
        /// </summary>
        private string _showFilePath;
        /// <summary>
        /// Last report built by the report button; null until then, and the source of the tables
        /// that the Excel and RTF writers lay out.
        /// </summary>
        private StudentReport report;
        #endregion

        #region Dependency
        /// <summary>
        /// Services marked with Dependency are read by Initialize, by the selection handlers and by
        /// every report and export path, so they must be set before PrintDialogShow calls
        /// Initialize.
        /// </summary>
        [Dependency]
        public IOfficialTicketsService OfficialTicketsService { get; set; }

        [Dependency]
        public IExamStudentService ExamStudentService { get; set; }

        [Dependency]
        public IExamService ExamService { get; set; }

        [Dependency]
        public IShadowAnswersService ShadowAnswersService { get; set; }

        #endregion

        /// <summary>
        /// Private, so the window is only created through PrintDialogShow, which also performs the
        /// required Initialize call.
        /// </summary>
        private PrintStudentForm()
        {
            // BuildUp runs first, before the markup is loaded and before any service property is
            // read.
            this.BuildUp();
            // These localized strings are put into the window's resources before
            // InitializeComponent, so markup loaded there can look them up by key; each falls back
            // to the given default text.
            this.Resources.Add("PrintStudentForm.Group", LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.Group", "Группа:"));
            this.Resources.Add("PrintStudentForm.DateTimeLearning", LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.DateTimeLearning", "Дата и время обучения"));
            this.Resources.Add("PrintStudentForm.Category", LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.Category", "Категория:"));
            this.Resources.Add("PrintStudentForm.Method", LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.Method", "Методика"));
            this.Resources.Add("PrintStudentForm.OldNew", LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.OldNew", "старая : новая"));
            InitializeComponent();

            // Captions that are set from code are assigned after InitializeComponent, because the
            // named controls exist only from that point on.
            txFio.Text = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.Fio_Crane", "ФИО кандидата:");
            txResultTest.Text = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ResultTest_Crane", "Результаты тестирования кандидатов");
            txDateTime.Text = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.DateTime", "Дата и время:");
            btShowReport.Content = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ShowReport", "Показать отчет");
            BtnExportExcel.Content = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.Export", "Экспорт отчета");
        }

        /// <summary>
        /// Both properties return null when their combo box has no selection or holds an item of
        /// another type.
        /// </summary>
        public Student curStudent => cbStudents.SelectedItem as Student;
        public Exam curExam => cbExams.SelectedItem as Exam;

        /// <summary>
        /// Builds the dialog, owned by the main window and kept off the taskbar, fills its student
        /// list with student preselected, and blocks until the user closes it.
        /// </summary>
        public static void PrintDialogShow(Student student, IList<Student> students)
        {
            var studentReportForm = new PrintStudentForm()
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false
            };
            studentReportForm.Initialize(student, students);
            studentReportForm.ShowDialog();
        }

        /// <summary>
        /// Narrows students to those linked through an exam-student record to at least one exam run
        /// by the current user, sorts them by upper-cased name and selects student.
        /// </summary>
        private void Initialize(Student student, IList<Student> students)
        {
            var studentsIdList = students.Select(s => s.Id).ToList();
            // Ids of all exams whose instructor is the logged-in user.
            var examsList = ExamService.SelectAllFromUserDatabase()
                                    .Where(e => e.InstructorId == App.Current.CurrentUser.Id)
                                    .Select(s => s.Id).ToList();

            // studentsIdList is replaced by the ids of supplied students that appear in a link to
            // one of those exams; duplicates can occur, but the list is only used for Contains
            // checks.
            studentsIdList = ExamStudentService.SelectAllFromUserDatabase()
                                                .Where(es => examsList.Contains(es.ExamId) && studentsIdList.Contains(es.StudentId))
                                                .Select(e => e.StudentId)
                                                .ToList();

            // Ordering by ToUpper makes the list case-insensitive, so "ivanov" and "Ivanov" sort
            // together.
            cbStudents.ItemsSource = students
                                    .Where(s => studentsIdList.Contains(s.Id))
                                    .OrderBy(s => s.Name.ToUpper())
                                    .ToList();

            // Setting the selection raises cbStudents_SelectionChanged, which loads the exam list;
            // if student was filtered out above, no item becomes selected.
            cbStudents.SelectedItem = student;
        }

        /// <summary>
        /// Reloads the exam list for the newly selected student and discards any report shown for
        /// the previous one.
        /// </summary>
        private void cbStudents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps only the current user's exams that have a question assigned to this student.
            // Include eagerly loads each exam's student links together with their questions and
            // tickets. Distinct removes repeats when several links point to the same exam, and the
            // newest exam comes first.
            cbExams.ItemsSource = ExamStudentService.SelectAllFromUserDatabase()
                                                .Where(ex => ex.StudentId == curStudent.Id
                                                       && ex.Exam.Instructor.Id == App.Current.CurrentUser.Id
                                                       && ex.ExamQuestionId != null
                                                            ).Select(ex => ex.Exam)
                                                .Include(e => e.ExamStudents.Select(es => es.ExamQuestion.Ticket))
                                                .Distinct()
                                                .OrderByDescending(ex => ex.Dt)
                                                .ToList();

            // Preselects the newest exam, which also raises cbExams_SelectionChanged.
            cbExams.SelectedIndex = 0;
            // Clearing the grid and disabling export keeps the user from exporting a report built
            // for a different student.
            gridReport.Children.Clear(); 
            BtnExportExcel.IsEnabled = false;
        }

        /// <summary>
        /// A new exam choice invalidates the displayed report, so it is cleared and export stays
        /// disabled until the report button is pressed again.
        /// </summary>
        private void cbExams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gridReport.Children.Clear();
            BtnExportExcel.IsEnabled = false;
        }

        /// <summary>
        /// Checks that both a student and an exam are chosen, showing a message and stopping
        /// otherwise. It then builds the report, places the control it returns in gridReport and
        /// enables export.
        /// </summary>
        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            var exam = cbExams.SelectedItem as Exam;
            if (curStudent == null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoChosenStudent);
                return;
            }
            if (exam == null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoChosenExamDate);
                return;
            }

            // ParentWidth is taken from the grid's current rendered width, so the report is sized
            // to the space it will occupy. The instance is kept in report for the Excel and RTF
            // writers.
            report = new MultiTableStudentReport(OfficialTicketsService, ShadowAnswersService)
            {
                ParentWidth = gridReport.ActualWidth,
                Exam = exam,
                Student = curStudent
            };

            gridReport.Children.Clear();
            // The grid holds only this report control, because it was emptied on the line before.
            gridReport.Children.Add(report.ExecuteReport());
            BtnExportExcel.IsEnabled = true;
        }

        /// <summary>
        /// The export button produces the PDF version of the report.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            CreatePdfReport();
        }

        /// <summary>
        /// Builds the PDF from the current selections rather than from the stored report. The
        /// builder calls run in a fixed order: document, title, header table, page numbering, then
        /// the error, skipped and correct tables, then the footer. Sections are appended in this
        /// order, so reordering the calls changes their order in the file.
        /// </summary>
        private void CreatePdfReport()
        {
            var builder = new MultiTablePdfBuilderService(OfficialTicketsService, ShadowAnswersService)
            {
                Exam = curExam,
                Student = curStudent
            };

            // CreateDocument supplies the document that every later builder call adds its sections
            // to.
            var document = builder.CreateDocument();
            builder.CreateReportTitle(document);
            builder.CreateHeaderTable(document);
            builder.CreatePageNumber(document);
            builder.CreateFailTable(document, TableName.Error);
            builder.CreateFailTable(document, TableName.Skip);
            builder.CreateFailTable(document, TableName.Correct);
            builder.CreateReportFooter(document);

            // The file name comes from the builder and is placed in the user's temp folder; the
            // path is kept in _showFilePath.
            _showFilePath = Path.Combine(Path.GetTempPath(), builder.CreateFileName());
            CreatePdf(document, _showFilePath);
            // Process.Start on a file path opens it with the application associated with PDF
            // files.
            Process.Start(_showFilePath);
        }

        /// <summary>
        /// Lays out the MigraDoc document and saves the rendered PDF to filePath.
        /// </summary>
        private void CreatePdf(Document document, string filePath)
        {
            // The true argument selects Unicode text rendering, and PdfFontEmbedding.Always embeds
            // the fonts in the file, so Cyrillic text displays without the fonts being installed.
            var renderer = new PdfDocumentRenderer(true, PdfFontEmbedding.Always) { Document = document };
            renderer.RenderDocument();
            renderer.Save(filePath);
        }

        #region Интерфейс к офисным приложениям
        /// <summary>
        /// Converts a 1-based column number to Excel letters in bijective base 26. For example, 28
        /// gives modulo 1 ("B"), then dividend 1 gives modulo 0 ("A"), so the result is "AB". For
        /// 26, modulo 25 gives "Z" and dividend becomes 0. Zero or negative input returns an empty
        /// string.
        /// </summary>
        private string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                // Subtracting 1 first maps 1..26 to 0..25, which are then offset from 65, the code
                // of 'A'. Without it, 26 would not become 'Z'.
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                // Removes the digit just produced. Because modulo is subtracted before dividing,
                // an exact multiple of 26 does not carry an extra letter.
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }

        /// <summary>
        /// Writes the student header and every table of the stored report into a new workbook in a
        /// running Excel instance. The application is made visible only after all cells are filled.
        /// </summary>
        private void ExportToExcel()
        {
            // Starts Excel through COM automation and adds one workbook; its first sheet receives
            // all output.
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            excelApp.Workbooks.Add();
            Microsoft.Office.Interop.Excel.Worksheet workSheet = (Microsoft.Office.Interop.Excel.Worksheet)excelApp.Workbooks[1].Sheets[1];

            // The largest number of questions sharing one ticket name for this student and exam.
            // It sets how far right the header value cells are merged.
            var examQuestionCount = ExamStudentService.SelectAllFromUserDatabase()
                             .Where(s => s.StudentId == curStudent.Id
                                  && s.Exam.Id == curExam.Id)
                             .Select(es => es.ExamQuestion)
                             .GroupBy(q => q.Ticket.Name)
                             .Max(g=>g.Count());

            // For rows 1 to 6, columns A:B are merged into a label cell and C up to column count+3
            // into a value cell. With 20 questions, the value cells span C through W.
            for (int i = 1; i < 7; i++)
            {
                workSheet.Range["A" + i.ToString(), "B" + i.ToString()].Merge(Type.Missing);
                workSheet.Range["C" + i.ToString(), GetExcelColumnName(examQuestionCount + 3) + i.ToString()].Merge(Type.Missing);
            }

            var tabFio = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportFio_Crane", "ФИО кандидата:");
            var tabJob = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportJobPlace_Crane", "Место работы кандидата:");

            // Labels go in column A and the matching values in column C of rows 1 to 4, because
            // the A:B and C:… merges make A and C the visible cells.
            workSheet.Range["A1", "A1"].Value2 = tabFio;
            workSheet.Range["A2", "A2"].Value2 = tabJob;
            workSheet.Range["A3", "A3"].Value2 = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportGroup", "Группа:");
            workSheet.Range["A4", "A4"].Value2 = LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportDateTime", "Дата и время обучения:");

            workSheet.Range["C1", "C1"].Style.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            workSheet.Range["C1", "C1"].Value2 = curStudent.Name;
            workSheet.Range["C2", "C3"].Style.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            workSheet.Range["C2", "C3"].Value2 = curStudent.JobPlace;
            workSheet.Range["C3", "C3"].Style.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            workSheet.Range["C3", "C3"].Value2 = curStudent.Group.Name;
            workSheet.Range["C4", "C4"].Value2 = curExam.Dt.ToShortDateString() + " " + curExam.Dt.ToShortTimeString();

            // Each table starts below the header block. rowOffset is the row just above the
            // table's two-row heading.
            int rowOffset = 5;
            foreach (var reportTable in report.ReportTables)
            {
                // The table's top-left cell reportTable[0][0] fills a two-row merged, bold,
                // bordered block in A:B at rows rowOffset+1 and rowOffset+2.
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].Merge(Type.Missing);
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].Columns.AutoFit();
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].Value = reportTable[0][0].Value.ToString();

                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].Font.Bold = true;
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, 1);
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].VerticalAlignment = XlVAlign.xlVAlignCenter;
                workSheet.Range["A" + (rowOffset + 1).ToString(), "B" + (rowOffset + 2).ToString()].HorizontalAlignment = XlHAlign.xlHAlignLeft;

                // Writes the row labels. Table row k (k = tableRowIndex-2, from 1 to RowCount-1)
                // goes to sheet row rowOffset+k+2, which matches the row used for the data cells
                // further down.
                for (int tableRowIndex = 3; tableRowIndex <= reportTable.RowCount + 1; tableRowIndex++)
                {
                    var r = workSheet.Range["A" + (tableRowIndex + rowOffset).ToString(), "B" + (tableRowIndex + rowOffset).ToString()];
                    r.Merge(Type.Missing);
                    r.Value2 = reportTable[tableRowIndex - 2][0].Value.ToString();
                    r.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, 1);
                    r.Font.Bold = true;
                    r.EntireColumn.AutoFit();
                    r.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                    // Block colouring applies only when Metodik is not 2, 3 or 4.
                    if (curExam.Metodik != 2 && curExam.Metodik != 3 && curExam.Metodik != 4)
                    {
                        if (tableRowIndex == 3)
                        {
                            // In the first label row, four 3-character spans starting at
                            // characters 1, 5, 9 and 13 get the four block colours. The colours
                            // are hex strings parsed into integers.
                            r.Characters[1, 3].Font.Color = int.Parse(StudentReport.Block1Color, NumberStyles.HexNumber);
                            r.Characters[5, 3].Font.Color = int.Parse(StudentReport.Block2Color, NumberStyles.HexNumber);
                            r.Characters[9, 3].Font.Color = int.Parse(StudentReport.Block3Color, NumberStyles.HexNumber);
                            r.Characters[13, 3].Font.Color = int.Parse(StudentReport.Block4Color, NumberStyles.HexNumber);
                        }

                        // For table rows 2 and 3, the whole label takes the colour of the first
                        // block whose lead cell carries a brush.
                        if (tableRowIndex == 4 || tableRowIndex == 5)
                        {
                            var indexValue = 0;
                            // Pairs each cell of the row with its position as a string and whether
                            // it has a ColorBrush. Positions 1, 6, 11 and 16 are the first cells
                            // of the four five-column blocks.
                            var exist = reportTable[tableRowIndex - 2].Select(c => new { Index = indexValue++.ToString(), exist = c.ColorBrush != null }).ToList();

                            if (exist.Where(c => c.exist).Select(c => c.Index).Contains("1"))
                            {
                                r.Font.Color = int.Parse(StudentReport.Block1Color, NumberStyles.HexNumber);
                            }
                            else if (exist.Where(c => c.exist).Select(c => c.Index).Contains("6"))
                            {
                                r.Font.Color = int.Parse(StudentReport.Block2Color, NumberStyles.HexNumber);
                            }
                            else if (exist.Where(c => c.exist).Select(c => c.Index).Contains("11"))
                            {
                                r.Font.Color = int.Parse(StudentReport.Block3Color, NumberStyles.HexNumber);
                            }
                            else if (exist.Where(c => c.exist).Select(c => c.Index).Contains("16"))
                            {
                                r.Font.Color = int.Parse(StudentReport.Block4Color, NumberStyles.HexNumber);
                            }
                        }
                    }
                }

                // Writes the column headings. Sheet column tableColIndex holds
                // reportTable[0][tableColIndex-2], so table column j lands in sheet column j+2 (C
                // for j = 1), across two merged rows.
                for (int tableColIndex = 3; tableColIndex <= reportTable.ColumnCount + 1; tableColIndex++)
                {
                    var range = workSheet.Range[workSheet.Cells[1 + rowOffset, tableColIndex],
                                                                  workSheet.Cells[2 + rowOffset, tableColIndex]];

                    range.Merge(Type.Missing);
                    var val = reportTable[0][tableColIndex - 2].Value.ToString();
                    range.Value2 = val;

                    if (curExam.Metodik != 2 && curExam.Metodik != 3 && curExam.Metodik != 4)
                    {
                        // Headings "1"–"5", "6"–"10", "11"–"15" and "16"–"20" take block colours 1
                        // to 4. Any other heading text keeps the default colour.
                        if (new[] { "1", "2", "3", "4", "5" }.Contains(val))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block1Color, NumberStyles.HexNumber);
                        }
                        else if (new[] { "6", "7", "8", "9", "10" }.Contains(val))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block2Color, NumberStyles.HexNumber);
                        }
                        else if (new[] { "11", "12", "13", "14", "15" }.Contains(val))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block3Color, NumberStyles.HexNumber);
                        }
                        else if (new[] { "16", "17", "18", "19", "20" }.Contains(val))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block4Color, NumberStyles.HexNumber);
                        }
                    }

                    range.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, 1);
                    range.Font.Bold = true;
                    range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    range.EntireColumn.AutoFit();
                }

                // Data cells: table cell (row, col) goes to sheet row row+2+rowOffset and sheet
                // column col+2, aligned with the labels and headings above. Null cells are left
                // blank and have no border.
                for (int tableRowIndex = 1; tableRowIndex < reportTable.RowCount; tableRowIndex++)
                {
                    for (int tableColIndex = 1; tableColIndex < reportTable.ColumnCount; tableColIndex++)
                    {
                        var cellValue = reportTable[tableRowIndex][tableColIndex];

                        if (cellValue != null)
                        {
                            var range = (Range)workSheet.Cells[tableRowIndex + 2 + rowOffset, tableColIndex + 2];

                            range.Value2 = cellValue.Value.ToString();
                            range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                            range.BorderAround(XlLineStyle.xlContinuous, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, 1);
                            if (cellValue.ColorBrush != null)
                            {
                                // The brush is compared by reference with the shared Red and Green
                                // instances, so only those exact objects produce a red or green
                                // fill. Any other brush leaves the cell unfilled.
                                if (cellValue.ColorBrush == System.Windows.Media.Brushes.Red)
                                {
                                    range.Interior.Color = XlRgbColor.rgbRed;
                                }
                                else if (cellValue.ColorBrush == System.Windows.Media.Brushes.Green)
                                {
                                    range.Interior.Color = XlRgbColor.rgbGreen;
                                }
                            }
                            range.EntireColumn.AutoFit();
                        }
                    }
                }

                // A table occupies rows rowOffset+1 through rowOffset+RowCount+1, so this step
                // leaves one blank row. For example, with offset 5 and 4 rows, the table uses rows
                // 6–10 and the next one starts at 12.
                rowOffset += reportTable.RowCount + 2;
            }

            // Hands the filled workbook to the user; nothing is saved from code.
            excelApp.Visible = true;
        }

        /// <summary>
        /// Builds the same header and report tables as an RTF document. It writes the document to a
        /// new numbered file in the temp folder and opens it with the associated application.
        /// </summary>
        private void ExportToRtf()
        {
            string filename = "";

            //Create document
            Document doc = new Document();
            // A4 portrait with 55-point margins on every side. These margins reduce the width that
            // InitTable divides among columns.
            doc.DefaultPageSetup.PageFormat = PageFormat.A4;
            doc.DefaultPageSetup.Orientation = Orientation.Portrait;
            doc.DefaultPageSetup.TopMargin = 55;
            doc.DefaultPageSetup.BottomMargin = 55;
            doc.DefaultPageSetup.LeftMargin = 55;
            doc.DefaultPageSetup.RightMargin = 55;


            Section section = doc.AddSection();
            // InitTable computes widths from the section's own page setup, so the section receives
            // a copy of the default setup with these values.
            section.PageSetup = doc.DefaultPageSetup.Clone();

            // A 4×2 table holds the student header: labels in column 0 and values in column 1.
            var tab0 = section.AddTable();
            InitTable(tab0, 4, 2);

            tab0[0, 0].AddParagraph(LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportFio_Crane", "ФИО кандидата:"));
            tab0[1, 0].AddParagraph(LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportJobPlace_Crane", "Место работы кандидата:"));
            tab0[2, 0].AddParagraph(LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportGroup", "Группа:"));
            tab0[3, 0].AddParagraph(LocalizationService.Instance.GetValueOrDefault("PrintStudentForm.ReportDateTime", "Дата и время обучения:"));

            tab0[0, 1].AddParagraph(curStudent.Name);
            // A missing job place becomes an empty paragraph instead of a null argument.
            tab0[1, 1].AddParagraph(curStudent.JobPlace != null ? curStudent.JobPlace : "");
            tab0[2, 1].AddParagraph(curStudent.Group.Name);
            tab0[3, 1].AddParagraph(curExam.Dt.ToShortDateString() + " " + curExam.Dt.ToShortTimeString());

            // cnt numbers the report tables from 1, so the second table can get its own column
            // widths.
            var cnt = 1;
            foreach (var reportTable in report.ReportTables)
            {
                // An empty paragraph separates consecutive tables.
                section.AddParagraph();
                var tab = section.AddTable();

                List<double> columnsWidth = null;
                // Only the second table gets percentage widths: 20% for the label column, with the
                // remaining 80% shared equally. With 5 columns, each of the other four gets 20%;
                // with 11, each gets 8%.
                if (cnt == 2)
                {
                    columnsWidth = new List<double>(new double[reportTable.ColumnCount]);
                    columnsWidth[0] = 20;
                    for (int i = 1; i < columnsWidth.Count; i++)
                    {
                        columnsWidth[i] = (100 - columnsWidth[0]) / (columnsWidth.Count - 1);
                    }
                }

                InitTable(tab, reportTable.RowCount, reportTable.ColumnCount, columnsWidth);

                // Column 0 of every row holds the bold row label, including the top-left cell of
                // the heading row.
                for (int tableRowIndex = 0; tableRowIndex <= reportTable.RowCount - 1; tableRowIndex++)
                {
                    tab[tableRowIndex, 0].AddParagraph().AddFormattedText(reportTable[tableRowIndex][0].Value.ToString()).Bold = true;
                }

                // Row 0 from column 1 onward holds the bold, centred column headings.
                for (int tableColIndex = 1; tableColIndex <= reportTable.ColumnCount - 1; tableColIndex++)
                {
                    var cellValue = reportTable[0][tableColIndex].Value.ToString();
                    var para = tab[0, tableColIndex].AddParagraph();
                    para.Format.Alignment = ParagraphAlignment.Center;
                    para.AddFormattedText(cellValue).Bold = true;
                }

                // Data cells are centred. Null cells leave the table cell empty, and only the
                // shared Red and Green brushes are turned into font colours from their RGB
                // components.
                for (int tableRowIndex = 1; tableRowIndex < reportTable.RowCount; tableRowIndex++)
                {
                    for (int tableColIndex = 1; tableColIndex < reportTable.ColumnCount; tableColIndex++)
                    {
                        var cellValue = reportTable[tableRowIndex][tableColIndex];

                        if (cellValue != null)
                        {
                            string text = null;
                            var para = tab[tableRowIndex, tableColIndex].AddParagraph();
                            para.Format.Alignment = ParagraphAlignment.Center;
                            text = cellValue.Value.ToString();
                            var formattedText = para.AddFormattedText(text);

                            if (cellValue.ColorBrush != null)
                            {
                                if (cellValue.ColorBrush == System.Windows.Media.Brushes.Red)
                                {
                                    formattedText.Font.Color = new MigraDoc.DocumentObjectModel.Color(System.Windows.Media.Brushes.Red.Color.R, System.Windows.Media.Brushes.Red.Color.G, System.Windows.Media.Brushes.Red.Color.B);
                                }
                                else if (cellValue.ColorBrush == System.Windows.Media.Brushes.Green)
                                {
                                    formattedText.Font.Color = new MigraDoc.DocumentObjectModel.Color(System.Windows.Media.Brushes.Green.Color.R, System.Windows.Media.Brushes.Green.Color.G, System.Windows.Media.Brushes.Green.Color.B);
                                }
                            }
                        }
                    }
                }
                ++cnt;
            }

            // The test type comes from the ticket of the first question linked to this student and
            // exam. First throws if there is no such link or no type with that id.
            var testTypeId = ExamStudentService.SelectAllFromUserDatabase()
                                    .First(s => s.StudentId == curStudent.Id
                                          && s.Exam.Id == curExam.Id).ExamQuestion.Ticket.TestTypeId;

            var typeName = OfficialTicketsService.GetTestTypeList().First(tt => tt.Id == testTypeId).Name;

            // The file name joins the localized "Report" word, the student name, the test type
            // name and the exam date and time with underscores.
            string eventName = LocalizationService.Instance.GetValueOrDefault("StudentContainer.Report", "Отчет")
                + "_" + curStudent.Name + "_" + typeName + "_" + curExam.Dt.ToShortDateString() + "_" + curExam.Dt.ToShortTimeString();

            eventName = eventName.Trim();
            // Spaces and characters that Windows forbids in file names, such as the ':' in the
            // time, are replaced by '_'.
            eventName = eventName.Replace(' ', '_').Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('\\', '_').Replace('?', '_').Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_');

            // The index increments after each probe, so the first free name among "name(1).rtf",
            // "name(2).rtf" and so on is kept. GetTempPath already ends with a separator, so plain
            // concatenation forms a valid path.
            int ind = 1;

            while (File.Exists(filename = Path.GetTempPath() + eventName + "(" + ind++ + ").rtf")) ;

            RtfDocumentRenderer rtfDocumentRenderer = new RtfDocumentRenderer();

            // OpenOrCreate is used on a name just checked to be free, so the file is new and the
            // renderer writes from the start.
            var stream = new FileStream(filename, FileMode.OpenOrCreate);

            rtfDocumentRenderer.Render(doc, stream, "");

            // With UseShellExecute, starting the RTF file path opens it in the associated editor.
            // Disposing the Process object releases only the handle, not the launched application.
            using (var process = new Process())
            {
                process.StartInfo.FileName = filename;
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
        }

        /// <summary>
        /// Sets 9-point text, small indents and 1-point borders, then adds columns × rows. Each
        /// column starts at an equal share of the printable width; when percentColumnWidth is
        /// given, its first entries override those widths as percentages.
        /// </summary>
        private static void InitTable(Table t, int rows, int columns, List<double> percentColumnWidth = null)
        {
            t.Format.Alignment = ParagraphAlignment.Left;
            t.Format.LeftIndent = 1;

            t.Format.RightIndent = 1;
            t.Format.Font.Size = 9;

            // Printable width is the page width minus both margins. For A4 with 55-point margins,
            // this is about 595 − 110 = 485 points.
            var pageWidth = t.Section.PageSetup.PageWidth
                                      - t.Section.PageSetup.LeftMargin
                                      - t.Section.PageSetup.RightMargin;

            // Set before the columns are added, this serves as the width of every column not
            // overridden below; for 4 columns, each is about 121 points.
            t.Columns.Width = pageWidth / columns;
            t.Borders.Width = 1;

            for (var c = columns; c > 0; c--)
            {
                t.AddColumn();
            }

            for (var r = rows; r > 0; r--)
            {
                t.AddRow();
            }

            for (var i = 0; i < columns; i++)
            {
                // Entries past the end of percentColumnWidth, or a null list, leave the equal
                // width in place. A list of 20/20/20/20/20 over 485 points gives 97 points per
                // column.
                if (percentColumnWidth != null && i < percentColumnWidth.Count)
                    t.Columns[i].Width = pageWidth * percentColumnWidth[i] / 100;
            }
        }
        #endregion

        /// <summary>
        /// Closes the dialog, which also returns control to PrintDialogShow after ShowDialog.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
