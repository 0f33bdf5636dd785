/*
 * Versioned question with an ordinal, text, a comment, an optional image reference and an optional
 * list of answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record Question : VersioningObjectBase<Question>
    {
        public int Ordinal { get; set; }

        /// <summary>
        /// Both image keys are nullable, so a question can exist with no image attached.
        /// </summary>
        public Guid? ImageInfoId { get; set; }

        public Guid? ImageInfoStableId { get; set; }

        public string Text { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Unlike PreviousVersionsList, this has no default, so it stays null until assigned.
        /// </summary>
        public IReadOnlyList<Answer>? AnswersList { get; set; }
    }
}
