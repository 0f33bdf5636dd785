/*
 * Holds one answer choice: its position, its text, and whether it is the correct one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.Data
{
    public record Answer
    {
        public int Ordinal { get; set; }

        public string Text { get; set; } = string.Empty;

        public bool IsCorrect { get; set; }
    }
}
