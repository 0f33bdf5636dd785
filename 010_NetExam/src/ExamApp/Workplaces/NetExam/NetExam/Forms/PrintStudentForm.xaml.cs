/*
 * Shows a modal WPF window where an instructor picks one of their students and one of that
 * student's exams, views the result report on screen, and exports it. PrintDialogShow creates the
 * window and fills the student list. Selecting a student refills the exam list. Any change of
 * student or exam clears the shown report and disables export until the report button is pressed
 * again. The report button keeps a StudentReport in a field that export reads: export first writes
 * an Excel workbook through Office interop from the report's tables, and if that throws it builds
 * a PDF and opens it instead.
 */
using NetExam.DataAccess.DB.Entities;
using NetExam.Reports;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Office = Microsoft.Office.Interop.Excel;

namespace NetExam.Forms
{
    /// <summary>
    /// Логика взаимодействия для PrintStudentForm.xaml
    /// </summary>
    public partial class PrintStudentForm : Window
    {
        /// <summary>
        /// The constructor is private, so callers open the window through PrintDialogShow.
        /// </summary>
        private PrintStudentForm()
        {
            // These localized strings are added to the window resources before
            // InitializeComponent, so they already exist while the markup is loaded and its
            // resource keys are resolved.
            Resources.Add("PrintStudentForm.Group", Common.Language.Instance.Get("PrintStudentForm.Group", "Группа:"));
            Resources.Add("PrintStudentForm.DateTimeLearning", Common.Language.Instance.Get("PrintStudentForm.DateTimeLearning", "Дата и время обучения"));
            Resources.Add("PrintStudentForm.Category", Common.Language.Instance.Get("PrintStudentForm.Category", "Категория:"));
            Resources.Add("PrintStudentForm.Method", Common.Language.Instance.Get("PrintStudentForm.Method", "Методика"));
            Resources.Add("PrintStudentForm.OldNew", Common.Language.Instance.Get("PrintStudentForm.OldNew", "старая : действующая"));
            this.InitializeComponent();

            // These texts are assigned after InitializeComponent, because the named controls exist
            // only once the markup has been loaded.
            txFio.Text = Common.Language.Instance.Get("PrintStudentForm.Fio", "ФИО кандидата:");
            txResultTest.Text = Common.Language.Instance.Get("PrintStudentForm.ResultTest", "Результаты тестирования кандидатов");
            txDateTime.Text = Common.Language.Instance.Get("PrintStudentForm.DateTime", "Дата и время:");
            btShowReport.Content = Common.Language.Instance.Get("PrintStudentForm.ShowReport", "Показать отчет");
            BtnExport.Content = Common.Language.Instance.Get("PrintStudentForm.Export", "Экспорт");
        }

        /// <summary>
        /// The 'as' cast yields null when nothing is selected, and BtnReport_Click checks for that
        /// case.
        /// </summary>
        public Student curStudent
        {
            get
            {
                return cbStudents.SelectedItem as Student;
            }
        }

        public Exam curExam
        {
            get
            {
                return cbExams.SelectedItem as Exam;
            }
        }

        /// <summary>
        /// This holds the last report built by BtnReport_Click; BtnExport_Click reads it later. It
        /// is not cleared when the selection changes, but export is disabled until a new report is
        /// built.
        /// </summary>
        StudentReport report;

        /// <summary>
        /// The list offers only students with at least one exam whose instructor is the current
        /// user, sorted by upper-cased last name, and it preselects the given student. Setting
        /// SelectedItem raises cbStudents_SelectionChanged, which fills the exam list. The dialog
        /// result is ignored and true is returned.
        /// </summary>
        public static bool PrintDialogShow(Student student, List<Student> students)
        {
            new PrintStudentForm()
            {
                Owner = Application.Current.MainWindow,
                ShowInTaskbar = false,
                cbStudents = { ItemsSource = students.Where(s=>s.ExamStudents.Any(es => es.Exam.Instructor.id == DB.Database.CurrentUser.id)).
                OrderBy(s=> s.lastName.ToUpper()), SelectedItem = student }
            }.ShowDialog();
            return true;
        }

        /// <summary>
        /// The exam list gets the selected student's exams run by the current user, without
        /// duplicates and newest first, and the first one is preselected. The shown report belongs
        /// to the previous selection, so it is removed and export is disabled.
        /// </summary>
        private void cbStudents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbExams.ItemsSource = curStudent.ExamStudents.Where(ex => ex.Exam.Instructor.id == DB.Database.CurrentUser.id).Select(ex => ex.Exam).Distinct().OrderByDescending(ex => ex.dt); ;
            cbExams.SelectedIndex = 0;
            gridReport.Children.Clear();
            BtnExport.IsEnabled = false;
        }

        /// <summary>
        /// A different exam makes the shown report stale, so it is removed and export stays off
        /// until the report is built again.
        /// </summary>
        private void cbExams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            gridReport.Children.Clear();
            BtnExport.IsEnabled = false;
        }
        
        /// <summary>
        /// Both selections are checked before anything is built, and each missing one gets its own
        /// message. The report's ExecuteReport result replaces the grid content, and only then is
        /// export enabled.
        /// </summary>
        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            var exam = cbExams.SelectedItem as Exam;
            if (curStudent == null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoChosenStudent, "", MsgWindowType.Informaton);
                return;
            }
            if (exam == null)
            {
                MsgWindow.Show(Common.NetExam.MessageText.PrintStudentNoChosenExamDate, "", MsgWindowType.Informaton);
                return;
            }

            report = new StudentReport();
            report.Exam = exam;
            report.Student = curStudent;
            gridReport.Children.Clear();
            gridReport.Children.Add(report.ExecuteReport());
            BtnExport.IsEnabled = true;
        }

        /// <summary>
        /// Turns a 1-based column number into Excel letters using bijective base 26. For 28: modulo
        /// 27%26=1 gives 'B', dividend becomes (28-1)/26=1, then modulo 0 gives 'A', so the result
        /// is "AB". For 26 the result is "Z". Zero or a negative number returns an empty string.
        /// </summary>
        string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }

        /// <summary>
        /// The document is built by ReportBuilderService from a header table and a result table. It
        /// is written to a temp file whose name holds the current tick count, so repeated exports
        /// do not overwrite each other, and the file is then opened with Process.Start.
        /// </summary>
        private void CreatePdfReport()
        {
            var service = new ReportBuilderService();
            var document = service.CreateDocument();
            service.CreateHeaderTable(document);
            service.CreateResultTable(document);

            string tempPath = Path.GetTempPath() + "tmpShow_" + DateTime.Now.Ticks + ".pdf";

            CreatePdf(document, tempPath);

            Process.Start(tempPath);
        }

        void CreatePdf(MigraDoc.DocumentObjectModel.Document document, string filePath)
        {
            // The first argument asks the renderer for Unicode output, which the Cyrillic texts
            // need. RenderDocument must run before Save.
            MigraDoc.Rendering.PdfDocumentRenderer docRenderer = new MigraDoc.Rendering.PdfDocumentRenderer(true, PdfSharp.Pdf.PdfFontEmbedding.Default);
            docRenderer.Document = document;
            docRenderer.RenderDocument();
            docRenderer.Save(filePath);
        }

        /// <summary>
        /// Export needs a built report with at least one table. Any exception from the Excel
        /// export, for example when Excel cannot be started through interop, switches to the PDF
        /// path. The PDF path shows its own success message here, while the Excel path shows its
        /// message inside CreateExcelReport.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            if (report == null || report.ReportTables == null || !report.ReportTables.Any())
            {
                MsgWindow.Show(this, Common.NetExam.MessageText.StudentReportNoData, "", MsgWindowType.Informaton);
                return;
            }
            try
            {
                CreateExcelReport();
            }
            catch
            {
                CreatePdfReport();
                MsgWindow.Show(Common.NetExam.MessageText.PrintExportSuccess, "", MsgWindowType.Informaton);
            }
        }

        private void CreateExcelReport()
        {
            // Starts Excel through COM, adds one workbook and writes to its first sheet.
            var oXL = new Office.Application();
            oXL.Workbooks.Add();
            Office.Workbook workbook = oXL.Workbooks[1];
            Office.Worksheet worksheet = workbook.Sheets[1];

            // Counts how many of this student's exam entries point at the selected exam. The count
            // sets how wide the header value cells are merged: with one entry, column 1+3=4 gives
            // "D", so C:D is merged in rows 1 to 6.
            var countStudents = curStudent.ExamStudents.Count(s => s.Exam.id == curExam.id);

            for (int i = 1; i < 7; i++)
            {
                worksheet.Range["A" + i.ToString(), "B" + i.ToString()].Merge();
                worksheet.Range["C" + i.ToString(), GetExcelColumnName(countStudents + 3) + i.ToString()].Merge();
            }
            var fioLabel = Common.Language.Instance.Get("PrintStudentForm.ReportFio", "ФИО кандидата:");
            var jobPlaceLabel = Common.Language.Instance.Get("PrintStudentForm.ReportJobPlace", "Место работы кандидата:");

            worksheet.Range["A1"].Value2 = fioLabel;
            worksheet.Range["A2"].Value2 = jobPlaceLabel;

            worksheet.Range["A3"].Value2 = Common.Language.Instance.Get("PrintStudentForm.ReportGroup", "Группа:");
            worksheet.Range["A4"].Value2 = Common.Language.Instance.Get("PrintStudentForm.ReportDateTime", "Дата и время обучения:");
            // Exams with metodik below 2 get two extra header rows, category and method. Other
            // exams get a single course row in A5.
            if (curExam.metodik < 2)
            {
                worksheet.Range["A5"].Value2 = Common.Language.Instance.Get("PrintStudentForm.ReportCategory", "Категория:");
                worksheet.Range["A6"].Value2 = Common.Language.Instance.Get("PrintStudentForm.ReportMethod", "Методика: ");
            }
            else
            {
                worksheet.Range["A5"].Value2 = Common.Language.Instance.Get("LessonSettings.Course", "Курс:");
            }
            


            worksheet.Range["C1"].Style.HorizontalAlignment = Office.XlHAlign.xlHAlignLeft;
            worksheet.Range["C1"].Value2 = curStudent.FullName;

            // C2:C3 first receive the job place. C3 is then overwritten with the group name just
            // below, so only C2 keeps the job place.
            worksheet.Range["C2", "C3"].Style.HorizontalAlignment = Office.XlHAlign.xlHAlignLeft;
            worksheet.Range["C2", "C3"].Value2 = curStudent.jobPlace;

            worksheet.Range["C3"].Style.HorizontalAlignment = Office.XlHAlign.xlHAlignLeft;
            worksheet.Range["C3"].Value2 = curStudent.Group.name;
            worksheet.Range["C4"].Value2 = curExam.dt.ToShortDateString() + " " + curExam.dt.ToShortTimeString();
            if (curExam.metodik < 2)
            {
                
                // For the listed methodologies the category cell shows the localized
                // dangerous-goods label. Otherwise it shows the category name that
                // DB.Database.StudentCategories gives for the student's category_type.
                worksheet.Range["C5"].Value2 = curExam.metodik == (int)MetodikEnum.METODIK_2009 ||
                                               curExam.metodik == (int)MetodikEnum.METODIK_2011_DIAG ||
                                               curExam.metodik == (int)MetodikEnum.METODIK_2011_25_DIAG ||
                                               curExam.metodik == (int)MetodikEnum.METODIK_2011_100_DIAG ? Common.Language.Instance.Get("PrintStudentForm.DOPOG_SHORT_M", "Опасные грузы") : DB.Database.StudentCategories[curStudent.category_type];
                worksheet.Range["C6"].Value2 = curExam.TestProcedureName;

            }
            else
            {
                worksheet.Range["C5"].Value2 = curExam.TestProcedureName;
            }
            
            // plusX is the sheet row just above the current table. The six header rows end at row
            // 6, so with plusX = 7 the first table's header starts at row 8 and row 7 stays empty.
            var plusX = 7;
            foreach (var table in report.ReportTables)
            {
                (worksheet.Range["A" + (plusX + 1).ToString(), "A" + (plusX + 1).ToString()]).Borders[Office.XlBordersIndex.xlDiagonalDown].Weight = 1;
                (worksheet.Range["B" + (plusX + 2).ToString(), "B" + (plusX + 2).ToString()]).Borders[Office.XlBordersIndex.xlDiagonalDown].Weight = 1;
                // The top-left cell of each table holds two labels separated by a backslash. The
                // first label goes into the lower-left cell and the last into the upper-right
                // cell, each crossed by a diagonal line, which forms a split corner header in A
                // and B.
                var downUpDiagonal = table[0][0].Value.ToString().Split('\\');
                worksheet.Range["A" + (plusX + 2).ToString(), "A" + (plusX + 2).ToString()].Value = downUpDiagonal.First() + "          ";
                worksheet.Range["A" + (plusX + 2).ToString(), "A" + (plusX + 2).ToString()].Font.Bold = true;
                worksheet.Range["B" + (plusX + 1).ToString(), "B" + (plusX + 1).ToString()].Value = downUpDiagonal.Last();
                worksheet.Range["B" + (plusX + 1).ToString(), "B" + (plusX + 1).ToString()].Font.Bold = true;
                worksheet.Range["A" + (plusX + 1).ToString(), "B" + (plusX + 2).ToString()].BorderAround(LineStyle: Office.XlLineStyle.xlContinuous, Weight: Office.XlBorderWeight.xlThin, ColorIndex: Office.XlColorIndex.xlColorIndexAutomatic, WeightAround: 1);
                // Each table row from 1 to RowCount-1 becomes a label in merged columns A:B at
                // sheet row i+plusX. With plusX = 7, i = 3 writes table row 1 to sheet row 10.
                for (int i = 3; i <= table.RowCount + 1; i++)
                {
                    var rangeFirstCol = worksheet.Range["A" + (i + plusX).ToString(), "B" + (i + plusX).ToString()];
                    rangeFirstCol.Merge();
                    rangeFirstCol.Value2 = table[i - 2][0].Value.ToString();
                    rangeFirstCol.BorderAround(LineStyle: Office.XlLineStyle.xlContinuous, Weight: Office.XlBorderWeight.xlThin,
                        ColorIndex: Office.XlColorIndex.xlColorIndexAutomatic, WeightAround: 1);
                    rangeFirstCol.Font.Bold = true;
                    rangeFirstCol.EntireColumn.AutoFit();
                    rangeFirstCol.HorizontalAlignment = Office.XlHAlign.xlHAlignLeft;
                    if (curExam.metodik != (int)MetodikEnum.METODIK_2009)
                    {
                        if (i == 3)
                        {
                            // On the first label row, cells are indexed relative to the merged
                            // range. [1,3], [5,3], [9,3] and [13,3] are column C at rows 10, 14,
                            // 18 and 22 of the first table, and they get the four block colours.
                            rangeFirstCol[1,3].Font.Color = int.Parse(StudentReport.Block1Color, System.Globalization.NumberStyles.HexNumber);
                            rangeFirstCol[5,3].Font.Color = int.Parse(StudentReport.Block2Color, System.Globalization.NumberStyles.HexNumber);
                            rangeFirstCol[9,3].Font.Color = int.Parse(StudentReport.Block3Color, System.Globalization.NumberStyles.HexNumber);
                            rangeFirstCol[13,3].Font.Color = int.Parse(StudentReport.Block4Color, System.Globalization.NumberStyles.HexNumber);
                        }
                        if (i == 4 || i == 5)
                        {
                            // For table rows 2 and 3, the label takes the colour of the first
                            // block whose starting column (1, 6, 11 or 16) has a coloured cell in
                            // that row. Indexes are compared as strings.
                            int indexValue = 0;
                            var blocksDictionary =
                                table[i - 2].Select(c => new {Index = (indexValue++).ToString(), exist = c.ColorBrush != null}).ToList();
                            if ((blocksDictionary.Where(c=>c.exist).Select(c=>c.Index)).Contains("1"))
                            {
                                rangeFirstCol.Font.Color = int.Parse(StudentReport.Block1Color, System.Globalization.NumberStyles.HexNumber);
                            }
                            else if((blocksDictionary.Where(c => c.exist).Select(c => c.Index)).Contains("6"))
                            {
                                rangeFirstCol.Font.Color = int.Parse(StudentReport.Block2Color, System.Globalization.NumberStyles.HexNumber);
                            }
                            else if ((blocksDictionary.Where(c => c.exist).Select(c => c.Index)).Contains("11"))
                            {
                                rangeFirstCol.Font.Color = int.Parse(StudentReport.Block3Color, System.Globalization.NumberStyles.HexNumber);
                            }
                            else if ((blocksDictionary.Where(c => c.exist).Select(c => c.Index)).Contains("16"))
                            {
                                rangeFirstCol.Font.Color = int.Parse(StudentReport.Block4Color, System.Globalization.NumberStyles.HexNumber);
                            }
                            
                        }
                    }
                }

                // Each table column from 1 to ColumnCount-1 becomes a header spanning the two
                // corner rows at sheet column i. For example, i = 3 puts table column 1 into
                // column C. Headers "1"–"5", "6"–"10", "11"–"15" and "16"–"20" are coloured by
                // block, except for METODIK_2009.
                for (int i = 3; i <= table.ColumnCount + 1; i++)
                {
                    var range = worksheet.Range[worksheet.Cells[1 + plusX, i], worksheet.Cells[2 + plusX, i]];
                    range.Merge();
                    var value = table[0][i - 2].Value.ToString();
                    range.Value2 = value;
                    if (curExam.metodik != (int)MetodikEnum.METODIK_2009)
                    {
                        if (new string[] { "1", "2", "3", "4", "5" }.Contains(value))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block1Color, System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (new string[] { "6", "7", "8", "9", "10" }.Contains(value))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block2Color, System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (new string[] { "11", "12", "13", "14", "15" }.Contains(value))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block3Color, System.Globalization.NumberStyles.HexNumber);
                        }
                        else if (new string[] { "16", "17", "18", "19", "20" }.Contains(value))
                        {
                            range.Font.Color = int.Parse(StudentReport.Block4Color, System.Globalization.NumberStyles.HexNumber);
                        }
                    }
                    
                    range.BorderAround(LineStyle: Office.XlLineStyle.xlContinuous, Weight: Office.XlBorderWeight.xlThin, ColorIndex: Office.XlColorIndex.xlColorIndexAutomatic, WeightAround: 1);
                    range.Font.Bold = true;
                    range.HorizontalAlignment = Office.XlHAlign.xlHAlignCenter;
                    range.EntireColumn.AutoFit();
                }

                // Data cell [i][j] goes to sheet row i+2+plusX and column j+2, matching the label
                // rows and header columns above. Null cells get no value and no border. A fill is
                // set only when the brush is the same object as Brushes.Red or Brushes.Green; any
                // other brush leaves the cell unfilled.
                for (int i = 1; i < table.RowCount; i++)
                {
                    for (int j = 1; j < table.ColumnCount; j++)
                    {
                        CellValue value = table[i][j];
                        if (value != null)
                        {
                            var range = worksheet.Cells[i + 2 + plusX, j + 2];
                            if (value.Value != null)
                            {
                                range.Value2 = value.Value.ToString();
                            }
                            range.HorizontalAlignment = Office.XlHAlign.xlHAlignCenter;
                            range.BorderAround(LineStyle: Office.XlLineStyle.xlContinuous, Weight: Office.XlBorderWeight.xlThin, ColorIndex: Office.XlColorIndex.xlColorIndexAutomatic, WeightAround: 1);
                            if (value.ColorBrush != null)
                            {
                                if (value.ColorBrush == Brushes.Red)
                                {
                                    range.Interior.Color = Office.XlRgbColor.rgbRed;
                                }
                                else if (value.ColorBrush == Brushes.Green)
                                {
                                    range.Interior.Color = Office.XlRgbColor.rgbGreen;
                                }
                            }

                            range.EntireColumn.AutoFit();
                        }
                    }
                }


                (worksheet.Range["W" + (plusX + 3).ToString(), "W" + (plusX + 1 + table.RowCount).ToString()]).Merge();
                (worksheet.Range["W" + (plusX + 3).ToString(), "W" + (plusX + 1 + table.RowCount).ToString()]).BorderAround(LineStyle: Office.XlLineStyle.xlContinuous, Weight: Office.XlBorderWeight.xlThin, ColorIndex: Office.XlColorIndex.xlColorIndexAutomatic, WeightAround: 1);
                (worksheet.Range["W" + (plusX + 3).ToString(), "W" + (plusX + 1 + table.RowCount).ToString()]).HorizontalAlignment = Office.XlHAlign.xlHAlignCenter;
                (worksheet.Range["W" + (plusX + 3).ToString(), "W" + (plusX + 1 + table.RowCount).ToString()]).VerticalAlignment = Office.XlHAlign.xlHAlignCenter;
                // The last data row is plusX+RowCount+1, so the next table's header starts two
                // rows later and one empty row separates the tables. With plusX = 7 and RowCount =
                // 5, data ends at row 13 and the next header starts at row 15.
                plusX += table.RowCount + 2;
            }

            // Excel is made visible and left open with the new workbook, so the user can view or
            // save it. The workbook is never saved here.
            oXL.Visible = true;
            MsgWindow.Show(Common.NetExam.MessageText.PrintExportToExcelSuccess, "", MsgWindowType.Informaton);
            
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
