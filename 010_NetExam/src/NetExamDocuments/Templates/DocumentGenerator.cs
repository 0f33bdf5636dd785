/*
 * Builds the signature block printed at the foot of exam documents as a WPF Grid. Every caption is
 * resolved through a localization service taken from Catel's ServiceLocator when the generator is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Catel.IoC;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Extensions;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Templates;

internal class DocumentGenerator
{
    private readonly ILocalizationService _localizationService;

    public DocumentGenerator()
    {
        _localizationService = ServiceLocator.Default.ResolveType<ILocalizationService>();
    }
    public Panel GetBottomSignaturePanel(ExamArchiveEntry examArchive, bool fillInspectorFIO)
    {
        var pnl = new Grid();
        pnl.Margin = new Thickness(0, 10, 0, 0);
        // Count <= 3 adds four auto-height rows of at least 55 units each; only rows 0 and 1 get
        // content, so rows 2 and 3 leave blank space below the signatures.
        while (pnl.RowDefinitions.Count <= 3)
            pnl.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto,
                MinHeight = 55
            });
        while (pnl.ColumnDefinitions.Count < 3)
            pnl.ColumnDefinitions.Add(new ColumnDefinition());

        var student_name = examArchive.StudentDisplayShortName;

        // Экзаменатор
        TextBlock block = GenerateUtils.GetTextBlock(_localizationService.GetValueOrDefault("PrintForm.Inspector", "Экзаменатор"));

        block.FontSize = 14;
        block.VerticalAlignment = VerticalAlignment.Top;
        block.HorizontalAlignment = HorizontalAlignment.Left;
        pnl.Children.Add(block);
        // The caption spans columns 0 and 1, and the signature panel is also placed in column 1 of
        // the same row, so the two share that cell; the caption's top-left alignment keeps it at
        // the cell's start.
        Grid.SetColumnSpan(block, 2);

        StackPanel pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.InspectorSignature", "(подпись экзаменатора)"),
            "");
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 1);
        string fio = "";
        if (fillInspectorFIO)
        {
            // Builds "LastName F.M." from the inspector's names; the middle initial and its dot
            // are left out when the middle name is null or empty, e.g. last name Orlov, first
            // Ivan, no middle name gives "Orlov I.".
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
        // The second row repeats the layout for the candidate: an acknowledgement caption, a blank
        // signature line, and the student's short display name in column 2.
        pnl_sub = GenerateUtils.GetPanelSignature(_localizationService.GetValueOrDefault("PrintForm.ReportFioStudent", "(Ф.И.О.)"), student_name);
        pnl_sub.Margin = new Thickness(10, 0, 0, 0);
        pnl.Children.Add(pnl_sub);
        Grid.SetColumn(pnl_sub, 2);
        Grid.SetRow(pnl_sub, 1);

        return pnl;
    }

}
