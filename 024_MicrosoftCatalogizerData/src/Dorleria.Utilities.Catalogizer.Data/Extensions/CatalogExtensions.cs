/*
 * Maps catalog storage records to data-layer types and back: leaf groups become themes or tickets
 * and back, groups become sections, and questions and image info convert both ways. Each mapping
 * copies the versioning fields (id, stable id, changing date, commit flag, replacement id).
 * Questions switch between a one-based correct-answer index and per-answer correctness flags, and
 * image names switch format through StringExtensions.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data.Extensions;

public static class CatalogExtensions
{
    /// <summary>
    /// Theme and Ticket are filled from the same fields, so a leaf group maps to either one the
    /// same way; its question list is not carried over.
    /// </summary>
    public static Theme ToTheme(this CatalogLeafGroup group)
    {
        return new Theme
        {
            Id = group.Id,
            Description = group.Description,
            ChangingDate = group.ChangingDate,
            Name = group.Name,
            StableId = group.StableId,
            IsCommited = group.IsCommited,
            ReplacedById = group.ReplacedById
        };
    }

    public static Ticket ToTicket(this CatalogLeafGroup group)
    {
        return new Ticket
        {
            Id = group.Id,
            Description = group.Description,
            ChangingDate = group.ChangingDate,
            Name = group.Name,
            StableId = group.StableId,
            IsCommited = group.IsCommited,
            ReplacedById = group.ReplacedById
        };
    }

    public static Question ToQuestion(this CatalogQuestion question)
    {
        // Answers get zero-based ordinals and are compared with CorrectAnswer minus one. For
        // answers [A, B, C] with CorrectAnswer 2, only B (ordinal 1) is correct; a CorrectAnswer
        // of 0 or above the count marks none.
        var aggregateAnswers = question.Answers.AsValueEnumerable()
            .Select((text, index) => new Answer
            {
                Ordinal = index, Text = text, IsCorrect = index == question.CorrectAnswer - 1
            }).ToList();

        // A default Guid Id is replaced with a new Guid, so the resulting question always has a
        // non-default id; any other id passes through unchanged.
        return new Question
        {
            Id = question.Id == default ? Guid.NewGuid() : question.Id,
            ChangingDate = question.ChangingDate,
            StableId = question.StableId,
            Text = question.Text,
            Comment = question.Comment,
            IsCommited = question.IsCommited,
            ReplacedById = question.ReplacedById,
            ImageInfoId = question.ImageInfoId,
            ImageInfoStableId = question.ImageInfoStableId,
            AnswersList = aggregateAnswers
        };
    }

    public static CatalogQuestion ToQuestion(
        this Question dataQuestion)
    {
        int correctAnswerValue = 0;

        if (dataQuestion.AnswersList != null)
        {
            while (correctAnswerValue < dataQuestion.AnswersList.Count)
            {
                if (dataQuestion.AnswersList[correctAnswerValue].IsCorrect)
                {
                    break;
                }

                correctAnswerValue++;
            }
        }

        correctAnswerValue++;

        // Answer texts keep list order, so the array positions match the loop index used above; a
        // null AnswersList yields an empty array.
        var catalogQuestion = new CatalogQuestion
        {
            Id = dataQuestion.Id == default ? Guid.NewGuid() : dataQuestion.Id,
            ChangingDate = dataQuestion.ChangingDate,
            StableId = dataQuestion.StableId,
            Text = dataQuestion.Text,
            Answers = dataQuestion.AnswersList?.AsValueEnumerable().Select(it => it.Text).ToArray() ?? [],
            Comment = dataQuestion.Comment,
            CorrectAnswer = correctAnswerValue,
            IsCommited = dataQuestion.IsCommited,
            ReplacedById = dataQuestion.ReplacedById,
            ImageInfoId = dataQuestion.ImageInfoId,
            ImageInfoStableId = dataQuestion.ImageInfoStableId
        };

        return catalogQuestion;
    }

    /// <summary>
    /// Each name gains a '$' prefix and forward slashes through NormalizeImageName;
    /// ConvertToCatalogImageInfo undoes this.
    /// </summary>
    public static ImageInfo ToImageInfo(
        this CatalogImageInfo info)
    {
        return new ImageInfo
        {
            Id = info.Id,
            StableId = info.StableId,
            LargeName = info.LargeName.NormalizeImageName(),
            PreviewName = info.PreviewName.NormalizeImageName(),
            SmallName = info.SmallName.NormalizeImageName(),
            ChangingDate = info.ChangingDate,
            IsCommited = info.IsCommited,
            ReplacedById = info.ReplacedById
        };
    }

    /// <summary>
    /// QuestionList starts empty here because the theme carries no questions to map.
    /// </summary>
    public static CatalogLeafGroup ToLeafGroup(this Theme theme)
    {
        var catalogLeafGroup = new CatalogLeafGroup
        {
            Id = theme.Id,
            Description = theme.Description,
            ChangingDate = theme.ChangingDate,
            Name = theme.Name,
            StableId = theme.StableId,
            IsCommited = theme.IsCommited,
            ReplacedById = theme.ReplacedById,
            QuestionList = [],
        };

        return catalogLeafGroup;
    }

    public static CatalogLeafGroup ToLeafGroup(this Ticket ticket)
    {
        var catalogLeafGroup = new CatalogLeafGroup
        {
            Id = ticket.Id,
            Description = ticket.Description,
            ChangingDate = ticket.ChangingDate,
            Name = ticket.Name,
            StableId = ticket.StableId,
            IsCommited = ticket.IsCommited,
            ReplacedById = ticket.ReplacedById,
            QuestionList = [],
        };

        return catalogLeafGroup;
    }

    /// <summary>
    /// Child group lists are not copied; only the descriptive and versioning fields carry over.
    /// </summary>
    public static Section ToSection(this CatalogGroup section)
    {
        return new Section
        {
            Id = section.Id,
            Description = section.Description,
            ChangingDate = section.ChangingDate,
            Name = section.Name,
            StableId = section.StableId,
            IsCommited = section.IsCommited,
            ReplacedById = section.ReplacedById
        };
    }

    /// <summary>
    /// NormalizeImageNameBack strips the '$' prefix and restores backslashes, reversing
    /// ToImageInfo.
    /// </summary>
    public static CatalogImageInfo ConvertToCatalogImageInfo(this ImageInfo info)
    {
        return new CatalogImageInfo
        {
            Id = info.Id,
            StableId = info.StableId,
            LargeName = info.LargeName.NormalizeImageNameBack(),
            PreviewName = info.PreviewName.NormalizeImageNameBack(),
            SmallName = info.SmallName.NormalizeImageNameBack(),
            ChangingDate = info.ChangingDate,
            IsCommited = info.IsCommited,
            ReplacedById = info.ReplacedById
        };
    }
}
