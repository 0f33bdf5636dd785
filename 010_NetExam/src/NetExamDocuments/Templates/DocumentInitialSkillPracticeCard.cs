/*
 * Produces the printed exam sheet for the initial vehicle-handling skills exam as one
 * fixed-document page. The constructor builds the whole card from an ExamArchiveEntry at once and
 * keeps it in practice_card, so later changes to the entry do not reach the printout.
 * AppendToDocument only adds that prebuilt element as a new page. GenerateCardPraktik lays out the
 * heading, the candidate data and the blank fields, then inserts the error table from
 * GenerateExamCardPractice1Table and the signature block from GetBottomSignaturePanel. Every
 * caption goes through the localization service, with a built-in text passed as the default.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.DB.Entities;
using Catel.IoC;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;

namespace Dorleria.NetExam.Templates;

internal class DocumentInitialSkillPracticeCard : IDocumentGenerator
{
    /// <summary>
    /// Holds the card built in the constructor; AppendToDocument reuses this element rather than
    /// building a new one.
    /// </summary>
    protected FrameworkElement practice_card;
    private IStudentCategoryService _studentCategoryService;
    private readonly ILocalizationService _localizationService;

    public DocumentInitialSkillPracticeCard(ExamArchiveEntry examArchive)
    {
        _localizationService = ServiceLocator.Default.ResolveType<ILocalizationService>();
        // Both services come from Catel's default ServiceLocator, so they must be registered
        // before an instance is created; the card is built only after they are resolved because
        // GenerateCardPraktik uses them.
        _studentCategoryService = ServiceLocator.Default.ResolveType<IStudentCategoryService>();
        practice_card = GenerateCardPraktik(examArchive);
    }

    public void AppendToDocument(FixedDocument doc)
    {
        GenerateUtils.new_page(doc, practice_card);
    }

    protected FrameworkElement GenerateCardPraktik(ExamArchiveEntry examArchive)
    {
        var card_grid = new Grid { Width = 730 };
        // Count <= 12 yields thirteen auto-height rows (0–12) over two equal columns; rows 5, 9
        // and 12 get no content and serve as vertical gaps.
        while (card_grid.RowDefinitions.Count <= 12)
            card_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        while (card_grid.ColumnDefinitions.Count < 2)
            card_grid.ColumnDefinitions.Add(new ColumnDefinition());
        var reportTitleSecondBaseLine1 = _localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine1", "проведения экзамена по первоначальным навыкам");
        var reportTitleSecondBaseLine2 = _localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.ReportTitleSecondBaseLine2", "управления транспортным средством");
        var reportTitleSecond = reportTitleSecondBaseLine1 + "\n" + reportTitleSecondBaseLine2;

        // Two leading line breaks push the title down, and MaxWidth limits it to 490 of the card's
        // 730 units.
        var report_title = GenerateUtils.GetTextBlock("\n\n" + _localizationService.GetValueOrDefault("PrintForm.ReportTitleFirst", "Экзаменационный лист")
                                                             + "\n" + reportTitleSecond);
        report_title.FontSize = 14;
        report_title.FontWeight = FontWeights.Bold;
        report_title.Margin = new Thickness(0, 0, 0, 10);
        report_title.MaxWidth = 490;
        card_grid.Children.Add(report_title);
        Grid.SetColumnSpan(report_title, 2);

        var data_pnl = GenerateUtils.GetPanelTitle_Content(_localizationService.GetValueOrDefault("PrintForm.ReportLastName", "Фамилия"), examArchive.LastName);
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 0);
        Grid.SetRow(data_pnl, 1);

        data_pnl = GenerateUtils.GetPanelTitle_Content(_localizationService.GetValueOrDefault("PrintForm.ReportFirstName", "Имя"), examArchive.FirstName);
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 1);
        Grid.SetRow(data_pnl, 1);

        data_pnl = GenerateUtils.GetPanelTitle_Content(_localizationService.GetValueOrDefault("PrintForm.ReportMiddleName", "Отчество"), examArchive.MiddleName);
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 0);
        Grid.SetRow(data_pnl, 2);

        var reportBirthday = _localizationService.GetValueOrDefault("PrintForm.ReportBirthday", "Дата рождения");
        // ToShortDateString follows the current culture's short date pattern.
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportBirthday, examArchive.Birthday.ToShortDateString());
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 1);
        Grid.SetRow(data_pnl, 2);

        var reportDateExamOfThe = _localizationService.GetValueOrDefault("PrintForm.ReportDateExamOfThe", "Дата проведения");
        // Date and place are left blank; only their captions are printed.
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportDateExamOfThe, "");
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 0);
        Grid.SetRow(data_pnl, 3);

        var reportPlaceExam = _localizationService.GetValueOrDefault("PrintForm.ReportPlaceExam", "Место проведения");
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportPlaceExam, "");
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 1);
        Grid.SetRow(data_pnl, 3);


        // Экзаменатор
        var inspector = _localizationService.GetValueOrDefault("PrintForm.Inspector", "Экзаменатор");
        // (должность, подразделение, звание, Ф.И.О.)
        var inspectorDataShort = _localizationService.GetValueOrDefault("PrintForm.InspectorDataShort", "(должность, подразделение, звание, Ф.И.О.)");
        // The parenthesised description goes in as an extra caption argument with an empty value,
        // and the field spans both columns.
        data_pnl = GenerateUtils.GetPanelTitle_Content(inspector, "", inspectorDataShort);
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 0);
        Grid.SetRow(data_pnl, 4);
        Grid.SetColumnSpan(data_pnl, 2);

        // Транспортное средство
        var practice_pnl = new DockPanel { VerticalAlignment = VerticalAlignment.Top };
        var reportVehicle = _localizationService.GetValueOrDefault("PrintForm.ReportVehicle", "Транспортное средство");
        // (марка, модель, государственный регистрационный знак)
        var reportVehicleData = _localizationService.GetValueOrDefault("PrintForm.ReportVehicleData", "(марка, модель, государственный регистрационный знак)");
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportVehicle, "", reportVehicleData);
        practice_pnl.Children.Add(data_pnl);
        // The vehicle field is wrapped in a top-aligned DockPanel placed in row 6, which leaves
        // row 5 empty above it.
        card_grid.Children.Add(practice_pnl);
        Grid.SetColumn(practice_pnl, 0);
        Grid.SetRow(practice_pnl, 6);
        Grid.SetColumnSpan(practice_pnl, 2);

        // Категория
        // На какие категории сдается экзамен
        var reportCategoryOrSubcategoryShort = _localizationService.GetValueOrDefault("PrintForm.ReportCategoryOrSubcategoryShort", "Категория (подкатегория)");
        // First throws InvalidOperationException when no category's Key equals the entry's
        // VehicleCategory, and that aborts building the card inside the constructor.
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportCategoryOrSubcategoryShort,
            _studentCategoryService.GetStudentCategories().First(e => e.Key == examArchive.VehicleCategory).Value);
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 0);
        Grid.SetRow(data_pnl, 7);


        // Тип трансмиссии
        var reportTransmissionType = _localizationService.GetValueOrDefault("PrintForm.ReportTransmissionType", "Тип трансмиссии");
        data_pnl = GenerateUtils.GetPanelTitle_Content(reportTransmissionType, "");
        card_grid.Children.Add(data_pnl);
        Grid.SetColumn(data_pnl, 1);
        Grid.SetRow(data_pnl, 7);

        // An empty 14-point text block in row 8 with a bottom margin, which only takes vertical
        // space above the table.
        var ExamListTable1 = GenerateUtils.GetTextBlock("");
        ExamListTable1.Margin = new Thickness(0, 0, 0, 10);
        ExamListTable1.FontSize = 14;
        card_grid.Children.Add(ExamListTable1);
        Grid.SetRow(ExamListTable1, 8);

        var tbl1 = GenerateExamCardPractice1Table(examArchive);
        card_grid.Children.Add(tbl1);
        tbl1.Margin = new Thickness(0, 0, 0, 10);
        Grid.SetRow(tbl1, 10);
        Grid.SetColumnSpan(tbl1, 2);

        // Passing false leaves the inspector name cell blank; only the student's short name is
        // filled in.
        var p = GetBottomSignaturePanel(examArchive, false);
        card_grid.Children.Add(p);
        Grid.SetRow(p, 11);
        Grid.SetColumnSpan(p, 2);


        return card_grid;
    }

    /// <summary>
    /// Table of eight columns: the number, the error description, and six exercise columns (2–7).
    /// Rows 0–1 are the header, rows 2–19 hold the eighteen errors, and row 20, the last of the 21
    /// rows created, holds the result.
    /// </summary>
    protected FrameworkElement GenerateExamCardPractice1Table(ExamArchiveEntry examArchive)
    {
        var tbl_grid = new Grid();
        while (tbl_grid.RowDefinitions.Count < 21) //21 row
            tbl_grid.RowDefinitions.Add(new RowDefinition { MinHeight = 25 });
        while (tbl_grid.ColumnDefinitions.Count < 8)
            tbl_grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 29.1 });
        // Column 0 is capped at 50 and column 1 gets at least 450, so the six exercise columns
        // share what is left, each at least 29.1 wide.
        tbl_grid.ColumnDefinitions[0].MaxWidth = 50;
        tbl_grid.ColumnDefinitions[1].MinWidth = 450;

        var NPP_block = GenerateUtils.GetNewBorder(_localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.SubParamNo", "N п/п"));
        tbl_grid.Children.Add(NPP_block);
        Grid.SetRowSpan(NPP_block, 2);

        NPP_block = GenerateUtils.GetNewBorder(_localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.FailListTableCaptionLine1", "Перечень ошибок") + "\n" + _localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.FailListTableCaptionLine2", "(номера подпунктов Административного регламента)"));
        tbl_grid.Children.Add(NPP_block);
        Grid.SetRowSpan(NPP_block, 2);
        Grid.SetColumn(NPP_block, 1);

        NPP_block = GenerateUtils.GetNewBorder(_localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.ExerciseNumCaption", "Номер упражнения"));
        tbl_grid.Children.Add(NPP_block);
        Grid.SetColumn(NPP_block, 2);
        // The exercise-number heading starts at column 2; WPF clamps a span that runs past the
        // last column, so the heading covers columns 2–7, above the six empty number cells in row
        // 1.
        Grid.SetColumnSpan(NPP_block, 18);

        for (var i = 0; i < 6; i++)
        {
            NPP_block = GenerateUtils.GetNewBorder("");
            tbl_grid.Children.Add(NPP_block);
            Grid.SetRow(NPP_block, 1);
            Grid.SetColumn(NPP_block, 2
                                      + i);
        }

        // Loop index row 0–17 maps to grid row row+2 and to printed error number row+1, e.g. row 0
        // is grid row 2 numbered "1", and row 17 is grid row 19 numbered "18".
        for (var row = 0; row < 18; row++)
        {
            var current_row = 2
                              + row;
            var failNumStr = (row + 1).ToString();
            NPP_block = GenerateUtils.GetNewBorder(failNumStr);
            tbl_grid.Children.Add(NPP_block);
            Grid.SetRow(NPP_block, current_row);
            Grid.SetColumn(NPP_block, 0);

            // The casts below expect GetNewBorder to put a TextBlock in the Border's Child, and
            // anything else throws InvalidCastException; the description is left-aligned and
            // wrapped within column 1.
            NPP_block = GenerateUtils.GetNewBorder(GetFailDescription(row));
            ((TextBlock)NPP_block.Child).Margin = new Thickness(5, 5, 5 ,5);
            ((TextBlock)NPP_block.Child).TextAlignment = TextAlignment.Left;
            ((TextBlock)NPP_block.Child).TextWrapping = TextWrapping.Wrap;
            tbl_grid.Children.Add(NPP_block);
            Grid.SetRow(NPP_block, current_row);
            Grid.SetColumn(NPP_block, 1);

            // Errors 17 and 18 (loop rows 16 and 17) get one cell merged across all six exercise
            // columns instead of six separate cells.
            if (row == 16
                || row == 17)
            {
                NPP_block = GenerateUtils.GetNewBorder("");
                tbl_grid.Children.Add(NPP_block);
                Grid.SetRow(NPP_block, current_row);
                Grid.SetColumn(NPP_block, 2);
                Grid.SetColumnSpan(NPP_block, 6);
            }
            else
                for (var i = 0; i < 6; i++)
                {
                    NPP_block = GenerateUtils.GetNewBorder("");
                    tbl_grid.Children.Add(NPP_block);
                    Grid.SetRow(NPP_block, current_row);
                    Grid.SetColumn(NPP_block, 2
                                              + i);
                }
        }

        // The result row sits at grid row 20, directly after the last error row, 19.
        var row999 = 20;

        // The result caption spans the number and description columns, and the cell that follows
        // is merged across columns 2–7.
        NPP_block = GenerateUtils.GetNewBorder(_localizationService.GetValueOrDefault("DocumentInitialSkillPracticeCard.ExamResult", "Результат экзамена (сдан/не сдан)"));

        ((TextBlock)NPP_block.Child).Margin = new Thickness(5, 5, 5, 5);
        ((TextBlock)NPP_block.Child).TextAlignment = TextAlignment.Left;
        tbl_grid.Children.Add(NPP_block);
        Grid.SetRow(NPP_block, row999);
        Grid.SetColumnSpan(NPP_block, 2);

        NPP_block = GenerateUtils.GetNewBorder("");
        tbl_grid.Children.Add(NPP_block);
        Grid.SetRow(NPP_block, row999);
        Grid.SetColumn(NPP_block, 2);
        Grid.SetColumnSpan(NPP_block, 6);

        return tbl_grid;
    }

    /// <summary>
    /// Same layout as DocumentGenerator.GetBottomSignaturePanel: four rows of at least 55 units,
    /// with the inspector caption, signature and optional initials in row 0 and the candidate
    /// acknowledgement, signature and short name in row 1.
    /// </summary>
    protected Panel GetBottomSignaturePanel(ExamArchiveEntry examArchive, bool fillInspectorFIO)
    {
        var pnl = new Grid();
        pnl.Margin = new Thickness(0, 10, 0, 0);
        while (pnl.RowDefinitions.Count <= 3)
            pnl.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 55 });
        while (pnl.ColumnDefinitions.Count < 3)
            pnl.ColumnDefinitions.Add(new ColumnDefinition());

        var student_name = examArchive.StudentDisplayShortName;

        var block = GenerateUtils.GetTextBlock(_localizationService.GetValueOrDefault("PrintForm.Inspector", "Экзаменатор"));
        block.FontSize = 14;
        block.VerticalAlignment = VerticalAlignment.Top;
        block.HorizontalAlignment = HorizontalAlignment.Left;
        pnl.Children.Add(block);
        Grid.SetColumnSpan(block, 2);

        var pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.InspectorSignature", "(подпись экзаменатора)"), "");
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 1);
        string fio = "";
        if (fillInspectorFIO)
        {
            // Initials are formatted as in DocumentGenerator: e.g. last Orlov, first Ivan, middle
            // Petrovich gives "Orlov I.P."; an empty middle name drops its initial and dot.
            fio = $"{examArchive.InspectorLastName} {examArchive.InspectorFirstName.SubstringSafe(0, 1)}.{(!string.IsNullOrEmpty(examArchive.InspectorMiddleName) ? examArchive.InspectorMiddleName.Substring(0, 1) + "." : "")}";
        }
        pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.ReportFioStudent", "(Ф.И.О.)"), fio);
        pnl_sub.Margin = new Thickness(10, 0, 0, 0);
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 2);

        block = GenerateUtils.GetTextBlock(_localizationService.GetValueOrDefault("PrintForm.ReportRusultIsFamiliar", "С результатом экзамена ознакомлен"));
        block.FontSize = 14;
        block.VerticalAlignment = VerticalAlignment.Top;
        block.HorizontalAlignment = HorizontalAlignment.Left;
        pnl.Children.Add(block);
        Grid.SetColumnSpan(block, 2);
        Grid.SetRow(block, 1);

        pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.ReportSignLower", "(подпись кандидата в водители)"), "");
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 1);
        Grid.SetRow(pnl_sub, 1);
        pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.ReportFioStudent", "(Ф.И.О.)"), student_name);
        pnl_sub.Margin = new Thickness(10, 0, 0, 0);
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 2);
        Grid.SetRow(pnl_sub, 1);

        return pnl;
    }

    /// <summary>
    /// failId is the zero-based table row 0–17; the localization key uses failId+1 padded to two
    /// digits, e.g. failId 0 looks up FailDescription_01 and failId 17 looks up FailDescription_18,
    /// with the matching built-in text as the default.
    /// </summary>
    protected string GetFailDescription(int failId)
    {
        // The array is rebuilt on every call, which happens once per table row.
        var descriptions = new[]
        {
            "Не приступил к выполнению упражнения (п. 113.1)",
            "Наехал колесом на линию разметки, обозначающую границы участков упражнений, или сбил разметочное оборудование (п. 113.2)",
            "Выехал за границы участков упражнений (п. 113.3)",
            "Пересек линию \"СТОП\" (п. 113.4)",
            "Не пересек контрольную линию (п. 113.5)",
            "Отклонился от заданной траектории движения (п. 113.6)",
            "Допустил остановку двигателя (п. 113.7)",
            "Остановился до линии разметки на расстоянии, превышающем контрольное значение (п. 113.8)",
            "Осуществлял движение задним ходом (п. 113.9)",
            "Коснулся ногой (ногами) поверхности площадки (п. 113.12)",
            "Не подал установленные сигналы (п. 113.12)",
            "Допустил откат транспортного средства на подъеме более чем на 0,3 м (п. 113.13)",
            "Нарушил правила проезда перекрестка (п. 113.14)",
            "Отказался от выполнения испытательного упражнения (п. 113.15)",
            "Время выполнения отдельного упражнения",
            "Превысил время выполнения отдельного упражнения (п. 113.11)",
            "Общее время выполнения упражнений",
            "Превысил общее время выполнения упражнений (п. 113.10)"
        };
        // descriptions[failId] is evaluated before the lookup, so a failId outside 0–17 throws
        // IndexOutOfRangeException even if a localized text exists.
        return _localizationService.GetValueOrDefault($"DocumentInitialSkillPracticeCard.FailDescription_{failId + 1:D2}", descriptions[failId]);
    }

}
