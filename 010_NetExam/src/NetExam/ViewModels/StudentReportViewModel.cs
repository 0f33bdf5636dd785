/*
 * Builds a read-only report of one student's test attempt. The constructor loads the questions and
 * per-question block records for the given exam-student rows, groups the records by block number,
 * and turns each group into a TestingBlock whose question list follows the records' order numbers.
 * One of three private helpers, chosen by the test type, then names and types each block using the
 * catalog service or the user-ticket service. The finished block list is handed to a
 * ReportTestProcessControlViewModel, and the result text and elapsed time are filled from the
 * archive entry when any block record exists.
 */
namespace Dorleria.NetExam.ViewModels;

using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.TestGenerator;
using Models;
using global::NetExam.DataAccess.DB.Entities;
using DB.Entities;
using global::DB.Data;
using SharedNetExam;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolkit;
using Toolkit.Localization;

public class StudentReportViewModel : ViewModelBase
{
    public static readonly PropertyData NameProperty = RegisterProperty<string>("Name");
    public static readonly PropertyData TestingTypeProperty = RegisterProperty<TestSettingsBase.TestType>("TestingType");

    public static readonly PropertyData ReportTestProcessControlViewModelProperty = RegisterProperty<ReportTestProcessControlViewModel>("ReportTestProcessControlViewModel");

    public static readonly PropertyData ElapsedTimeProperty = RegisterProperty<TimeSpan>("ElapsedTime");
    public static readonly PropertyData ResultProperty = RegisterProperty<string>("Result");

    public static readonly PropertyData StudentProperty = RegisterProperty<Student>("Student");
    public static readonly PropertyData ExamArchiveProperty = RegisterProperty<ExamArchiveEntry>("ExamArchive");

    /// <summary>
    /// Filled by the constructor in ascending block-number order, and this same list instance is
    /// passed to ReportTestProcessControlViewModel.
    /// </summary>
    public IList<TestingBlock> TestingBlocks;

    private readonly IGimsCatalogizer m_gimsCatalogizer;
    private readonly IUserTicketDbService m_userTicketDbService;

    /// <summary>
    /// Leaves both service fields and TestingBlocks unset, so nothing built by the other
    /// constructor exists on an instance made this way.
    /// </summary>
    protected StudentReportViewModel() { }
    public StudentReportViewModel(ETestTypes methodikType, Student student, ExamArchiveEntry examArchive, IList<ExamStudent> examStudents,
        IGimsCatalogizer gimsCatalogizer, IUserTicketDbService userTicketDbService, ITestTypeService testTypeService, IExamStudentGimsService examStudentGimsService, IExamService examService)
    {
        m_gimsCatalogizer = gimsCatalogizer;
        m_userTicketDbService = userTicketDbService;
        Student = student;
        ExamArchive = examArchive;
        TestingBlocks = new List<TestingBlock>();

        // Questions for every row are fetched in one call, and each block below filters this list
        // instead of calling the catalog again.
        var questionsByExamStudents = m_gimsCatalogizer.GetQuestionsByIdList(examStudents.Select(q => q.QuestionId)).ToList();
        var examStudentGims = examStudentGimsService.GetExamStudentsGimsByExamStudentIds(examStudents.Select(s => s.Id)).ToList();

        // OrderBy before GroupBy matters because GroupBy keeps first-occurrence order, so records
        // with BlockNum 2, 1, 2 yield block 1 and then block 2.
        foreach(var studentGims in examStudentGims
            .OrderBy(o => o.BlockNum)
            .GroupBy(g => g.BlockNum)
            .Select(s => s))
        {
            var examStudentGimsOrdered = studentGims.AsEnumerable().OrderBy(o => o.OrderNum).ToList();
            var examStudentsOrderedIdList = examStudentGimsOrdered.Select(s => s.ExamStudentId).ToList();

            // Sorts the exam-student rows by each Id's position in the OrderNum-ordered id list;
            // for ids [c, a], row c comes before row a whatever their original order.
            var examStudentsOrdered = examStudents.Where(e => examStudentsOrderedIdList.Contains(e.Id)).OrderBy(o => examStudentsOrderedIdList.IndexOf(o.Id)).ToList();

            var questionsIds = examStudentsOrdered.Select(s => s.QuestionId).ToList();
            // Keeps only this block's questions, and the next line orders them by the first
            // position of their id in questionsIds.
            var questionsByExamStudents2 = questionsByExamStudents.Where(q => questionsIds.Contains(q.Id)).ToList();
            var questionsByExamStudents3 = questionsByExamStudents2.OrderBy(o => questionsIds.IndexOf(o.Id)).ToList();

            // Maps each question id to the block record of the first row asking that question, and
            // the value is null if no record matches. ToDictionary throws if two entries left
            // after Distinct share an Id.
            var questionToExamStudentGims = questionsByExamStudents2
                .Distinct()
                .ToDictionary(
                    question => question.Id,
                    question =>
                    {
                        var examStudentId = examStudentsOrdered.FirstOrDefault(es => es.QuestionId == question.Id)?.Id;
                        return examStudentGimsOrdered.FirstOrDefault(es => es.ExamStudentId == examStudentId);
                    });

            // Theme and subsection come from the block's first record, the one with the lowest
            // OrderNum, and are used for the whole block.
            Guid? themesId = examStudentGimsOrdered.FirstOrDefault()?.ThemeId;
            Guid? subsectionId = examStudentGimsOrdered.FirstOrDefault()?.SubsectionId;
            // First() throws InvalidOperationException if none of the given rows matches this
            // block's records.
            var isBonusBlock = examStudentsOrdered.First().IsBonus;

            var testingBlock = new TestingBlock()
            {
                QuestionList = questionsByExamStudents3.Select(question =>
                    {
                        var g = examStudents.FirstOrDefault(f => f.QuestionId == question.Id);
                        // The row is looked up across all of examStudents, not just this block.
                        // QuestionNumber is the zero-based position in the sorted list.
                        // AnswerNumber adds one to the stored string, so "0" becomes 1, and a null
                        // or non-numeric value gives null.
                        return new QuestionDescriptor()
                        {
                            Name = questionToExamStudentGims[question.Id].QuestionName,
                            QuestionId = question.StableId,
                            QuestionNumber = questionsByExamStudents3.IndexOf(question),
                            IsAnswerCorrect = g?.IsCorrect ?? false,
                            AnswerNumber = int.TryParse(g?.AnswerNumber, out var answNumber) ? answNumber + 1 : default(int?),
                        };
                    })
                    .ToList(),
            };

            // Any test type not listed here leaves the block's Name and BlockType at their
            // defaults, and the block is still added.
            switch(methodikType)
            {
                case ETestTypes.InnerTest:
                {
                    ProcessThemesBlock(testingBlock, themesId, subsectionId);
                    break;
                }
                case ETestTypes.Schedule:
                {
                    // The ticket id is read from the block's first record only.
                    var userTicketId = examStudentGimsOrdered.First().UserTicketId;
                    ProcessCustomBlock(testingBlock, userTicketId);
                    break;
                }
                case ETestTypes.Methods:
                case ETestTypes.Exam:
                {
                    ProcessMethodsOrExamBlock(testingBlock, isBonusBlock, subsectionId);
                    break;
                }
            }

            TestingBlocks.Add(testingBlock);
        }

        // Created only after every block has been added, so it receives the complete list.
        ReportTestProcessControlViewModel = new ReportTestProcessControlViewModel(TestingBlocks);

        // Gets the default value when no entry in the type list matches methodikType.
        TestingType = testTypeService.GetTypesList().FirstOrDefault(tt => tt.Type == methodikType);

        // Result and ElapsedTime are set only when at least one block record exists, and otherwise
        // keep their defaults. Elapsed is stored as ticks.
        if(examStudentGims.FirstOrDefault() != null)
        {
            Result = examArchive.ExamResult ? LocalizableString.Create("StudenReport.Success", "ЗАЧТЕНО") : LocalizableString.Create("StudenReport.Fail", "НЕ ЗАЧТЕНО");
            ElapsedTime = TimeSpan.FromTicks(examArchive.Elapsed);
        }
    }

    /// <summary>
    /// Names the block after its theme, or after its subsection if there is no theme, or gives it
    /// an empty name. A block type is set only when a subsection exists: ShipType when the theme's
    /// section name equals the fixed literal, and ShipRegion otherwise. A missing theme is passed
    /// as Guid.Empty, and a null section gives an empty parent name.
    /// </summary>
    private void ProcessThemesBlock(TestingBlock testingBlock, Guid? themeId, Guid? subsectionId)
    {
        testingBlock.Name = themeId.HasValue
            ? m_gimsCatalogizer.GetThemeById((Guid)themeId).Name
            : subsectionId.HasValue
                ? m_gimsCatalogizer.GetSubsectionById((Guid)(subsectionId)).Name
                : string.Empty;

        var parent = m_gimsCatalogizer.GetSectionByThemeId(themeId ?? Guid.Empty)?.Name ?? string.Empty;
        testingBlock.BlockType = subsectionId.HasValue ? parent == "Тип судна" ? EBlockType.ShipType : EBlockType.ShipRegion : default(EBlockType?);
        testingBlock.SubsectionId = subsectionId ?? Guid.Empty;
        testingBlock.ThemeId = themeId ?? Guid.Empty;
    }

    /// <summary>
    /// A missing ticket id is passed as Guid.Empty, and a ticket that is not found falls back to
    /// the fixed name literal. The block type is always Custom.
    /// </summary>
    private void ProcessCustomBlock(TestingBlock testingBlock, Guid? userTicketId)
    {
        testingBlock.Name = m_userTicketDbService.GetTicketById(userTicketId ?? Guid.Empty)?.Name ?? "Тест удалён";
        testingBlock.BlockType = EBlockType.Custom;
    }

    /// <summary>
    /// A bonus block gets a fixed name, the Bonus type and an empty SubsectionId. Other blocks are
    /// named after their subsection, and the type comes from that subsection's parent section.
    /// ThemeId is never set here.
    /// </summary>
    private void ProcessMethodsOrExamBlock(TestingBlock testingBlock, bool isBonusBlock, Guid? subsectionId)
    {
        var name = isBonusBlock ? "Дополнительные вопросы" : subsectionId.HasValue ? m_gimsCatalogizer.GetSubsectionById((Guid)(subsectionId)).Name : string.Empty;
        var parent = m_gimsCatalogizer.GetSectionBySubsectionId(subsectionId ?? Guid.Empty)?.Name ?? string.Empty;

        testingBlock.Name = name;
        // A non-bonus block without a subsection has an empty parent name and so becomes
        // ShipRegion.
        testingBlock.BlockType = isBonusBlock ? EBlockType.Bonus : parent == "Тип судна" ? EBlockType.ShipType : EBlockType.ShipRegion;
        testingBlock.SubsectionId = isBonusBlock ? Guid.Empty : subsectionId ?? Guid.Empty;
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public string Name
    {
        get { return GetValue<string>(NameProperty); }
        set { SetValue(NameProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public TestSettingsBase.TestType TestingType
    {
        get { return GetValue<TestSettingsBase.TestType>(TestingTypeProperty); }
        set { SetValue(TestingTypeProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public ReportTestProcessControlViewModel ReportTestProcessControlViewModel
    {
        get { return GetValue<ReportTestProcessControlViewModel>(ReportTestProcessControlViewModelProperty); }
        set { SetValue(ReportTestProcessControlViewModelProperty, value); }
    }

    /// <summary>
    /// Stays zero unless the constructor found block records.
    /// </summary>
    public TimeSpan ElapsedTime
    {
        get { return GetValue<TimeSpan>(ElapsedTimeProperty); }
        set { SetValue(ElapsedTimeProperty, value); }
    }

    /// <summary>
    /// Holds the success or fail text chosen from ExamArchive.ExamResult, and stays null when there
    /// were no block records.
    /// </summary>
    public string Result
    {
        get { return GetValue<string>(ResultProperty); }
        set { SetValue(ResultProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public Student Student
    {
        get { return GetValue<Student>(StudentProperty); }
        set { SetValue(StudentProperty, value); }
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public ExamArchiveEntry ExamArchive
    {
        get { return GetValue<ExamArchiveEntry>(ExamArchiveProperty); }
        set { SetValue(ExamArchiveProperty, value); }
    }
}
