/*
 * Ticket record that also carries its questions, an empty list by default.
 */
namespace Dorleria.Utilities.Catalogizer.Data.Aggregate;

public record AggregateTicket : Ticket, IAggregateTest
{
    public IReadOnlyList<Question> Questions { get; set; } = [];
}
