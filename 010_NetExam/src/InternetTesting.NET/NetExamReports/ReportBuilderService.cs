/*
 * Builds a MigraDoc document that reports one candidate's exam session, with every field read from
 * m_sessionData, which StudentReport supplies. CreateDocument makes the empty document with
 * margins and base font, and the other methods each append content to it. CreateReportTitle always
 * adds a new section. CreateHeaderTable and CreatePageNumber add one only when none exists.
 * CreateReportFooter and CreateResultTable write into document.LastSection without checking it, so
 * a section must already exist before they are called. The header table and the result table are
 * both 18 cm wide, so they line up on the page.
 */
using Common;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;

using System;

namespace NetExam.Reports
{
    public class ReportBuilderService : StudentReport
    {
        /// <summary>
        /// A plain double converts to a MigraDoc Unit in points, so each border is 0.75 pt.
        /// </summary>
        private const double m_borderWidth = 0.75;

        public Document CreateDocument()
        {
            //Создаем новый  PDF документ
            Document document = new Document();
            //Определяем свойства документа
            document.DefaultPageSetup.TopMargin = 30;
            // Both values are in points.
            document.DefaultPageSetup.BottomMargin = 30;
            // Задаём параметры стандартного стиля
            document.Styles["Normal"].Font.Size = 8;
            return document;
        }

        public void CreateReportTitle(Document document)
        {
            //Создаём новый раздел 
            Section section = document.AddSection();

            // StartingNumber 1 makes the page field in CreatePageNumber count from 1 in this
            // section.
            section.PageSetup.PageFormat = PageFormat.Letter;
            section.PageSetup.StartingNumber = 1;

            Paragraph paragraph = section.AddParagraph("Статистика по пользователю:");// Создаем заголовок
            paragraph.Format.Font.Color = Colors.DarkBlue;
            paragraph.Format.Font.Size = Unit.FromPoint(10);
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            // Clone gives the name paragraph its own copy of the title format (dark blue, 10 pt,
            // centred) instead of sharing one object. The two newlines leave blank lines before
            // the next content.
            section.AddParagraph(m_sessionData.Name + "\n\n").Format = paragraph.Format.Clone();
        }

        public void CreatePageNumber(Document document)
        {
            // Reuses the last section when there is one, so the footer lands on the section
            // already holding the report.
            Section section = document.LastSection ?? document.AddSection();

            // The primary footer repeats on each page of the section, and the page and page-count
            // fields are filled in at render time, e.g. "Страница 2 из 3".
            Paragraph paragraph = section.Footers.Primary.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Right;
            paragraph.AddTab();
            paragraph.AddText("Страница ");
            paragraph.AddPageField();
            paragraph.AddText(" из ");
            paragraph.AddNumPagesField();
        }

        public void CreateReportFooter(Document document)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.AddText("Дата формирования отчёта: ");
            // The backslashes escape the dots so they print literally, giving e.g. 05.03.2024 for
            // the rendering date.
            paragraph.AddDateField("dd\\.MM\\.yyyy");
            // Needs an existing section; LastSection is dereferenced without a check.
            document.LastSection.Add(paragraph);
            paragraph.AddText("");
        }

        /// <summary>
        /// Left-aligns both cells of a label/value row; it is called for every row that receives
        /// text.
        /// </summary>
        private void formatRow(Row row)
        {
            row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
            row.Cells[1].Format.Alignment = ParagraphAlignment.Left;
        }

        public void CreateHeaderTable(Document document)
        {
            // Two columns, 4 cm for labels and 14 cm for values, 18 cm in total.
            Table table = new Table();
            // Задаём размеры столбиков
            table.AddColumn(Unit.FromCentimeter(4)).Format.Alignment = ParagraphAlignment.Left;
            table.AddColumn(Unit.FromCentimeter(14));

            var row = table.AddRow();
            formatRow(row);
            row.Cells[0].AddParagraph("ФИО кандидата:");
            row.Cells[1].AddParagraph(m_sessionData.Name);
            // The rows added without text act as blank spacers between the label rows.
            table.AddRow();

            row = table.AddRow();
            formatRow(row);
            row.Cells[0].AddParagraph("Место работы кандидата:");
            row.Cells[1].AddParagraph(m_sessionData.Job);
            table.AddRow();

            row = table.AddRow();
            formatRow(row);
            row.Cells[0].AddParagraph("Группа:");
            row.Cells[1].AddParagraph(m_sessionData.Group);
            table.AddRow();

            row = table.AddRow();
            formatRow(row);
            row.Cells[0].AddParagraph("Дата и время обучения:");
            row.Cells[1].AddParagraph(m_sessionData.Date);

            // One branch shows only the course (Methodology), and the other shows both Category
            // and Methodology.
            if (m_sessionData.IsDopog)
            {
                table.AddRow();
                row = table.AddRow();
                formatRow(row);
                row.Cells[0].AddParagraph("Курс:");
                row.Cells[1].AddParagraph(m_sessionData.Methodology);
            }
            else
            {
                table.AddRow();
                row = table.AddRow();
                formatRow(row);
                row.Cells[0].AddParagraph("Категория:");
                row.Cells[1].AddParagraph(m_sessionData.Category);
                table.AddRow();

                row = table.AddRow();
                formatRow(row);
                row.Cells[0].AddParagraph("Методика: ");
                row.Cells[1].AddParagraph(m_sessionData.Methodology);
            }

            // Guarantees a section exists so the LastSection.Add below has a target.
            if (document.LastSection == null)
            {
                document.AddSection();
                var paragraph = new Paragraph();
                paragraph.Format.Alignment = ParagraphAlignment.Center;
                table.Format.Alignment = ParagraphAlignment.Center;
            }
            document.LastSection.Add(table);

            // The empty paragraph separates the table from whatever is added next.
            document.LastSection.AddParagraph();
        }

        public void CreateResultTable(Document document)
        {
            // The first argument 255 is full opacity.
            Color green = Color.FromRgbColor(255, new Color(0, 255, 0));
            Color red = Color.FromRgbColor(255, new Color(255, 0, 0));

            Table table = new Table();
            table.AddColumn(Unit.FromCentimeter(4));

            for (int i = 1; i <= m_sessionData.Questions.Count; i++)
            {
                // The question columns share 12 cm evenly, e.g. 10 questions give 1.2 cm each.
                // With the 4 cm ticket column and 2 cm result column the table is 18 cm wide. With
                // no questions this loop adds nothing, and the result column becomes index 1.
                table.AddColumn(Unit.FromCentimeter(12.0 / (double)m_sessionData.Questions.Count));
            }
            table.AddColumn(Unit.FromCentimeter(2));

            var row = table.AddRow();
            // The corner cell is split diagonally, with the question-number label aligned right
            // and the ticket label aligned left.
            row.Cells[0].Borders.DiagonalDown.Visible = true;
            row.Cells[0].AddParagraph(Common.Language.Instance.Get("StudentReport.NumberQuestion", "№ вопроса")).Format.Alignment = ParagraphAlignment.Right;
            row.Cells[0].AddParagraph(Common.Language.Instance.Get("StudentReport.Bilet", "Билет")).Format.Alignment = ParagraphAlignment.Left;

            for (int i = 1; i <= m_sessionData.Questions.Count; i++)
            {
                row.Cells[i].AddParagraph(i.ToString()).Format.Alignment = ParagraphAlignment.Center;
            }
            // The result column always sits at index Count + 1, just after the last question
            // column.
            row.Cells[m_sessionData.Questions.Count + 1].AddParagraph(Common.Language.Instance.Get("StudentReport.Result", "Результат"));
            row.Borders.Width = m_borderWidth;

            row = table.AddRow();
            row.Cells[0].AddParagraph(m_sessionData.Tickets);
            for (int i = 1; i <= m_sessionData.Questions.Count; i++)
            {
                // Each question cell is shaded green when the answer was correct and red
                // otherwise.
                row.Cells[i].Shading.Color = m_sessionData.Questions[i - 1].IsCorrect ? green : red;
                // The stored answer is a zero-based index and is shown one higher, so "2" prints
                // as 3. A null or non-numeric value fails TryParse and leaves the cell empty.
                if (int.TryParse(m_sessionData.Questions[i - 1].YouAnswer, out int outRes))
                {
                    row.Cells[i].AddParagraph((outRes + 1).ToString()).Format.Alignment = ParagraphAlignment.Center;
                }
                else
                {
                    row.Cells[i].AddParagraph("");
                }
            }
            string result = m_sessionData.Result ? Common.Language.Instance.Get("StudentReport.Make", "Сдал") : Common.Language.Instance.Get("StudentReport.Unmake", "Не сдал");
            // The pass or fail text is coloured with the same green and red as the cells.
            row.Cells[m_sessionData.Questions.Count + 1].Format.Font.Color = m_sessionData.Result ? green : red;
            row.Cells[m_sessionData.Questions.Count + 1].AddParagraph(result);
            row.Borders.Width = m_borderWidth;
            row.Borders.Bottom.Width = m_borderWidth;
            // Like the footer, this needs LastSection to exist.
            document.LastSection.Add(table);

            document.LastSection.AddParagraph();
        }
    }
}
