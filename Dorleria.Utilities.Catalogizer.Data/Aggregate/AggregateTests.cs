namespace Dorleria.Utilities.Catalogizer.Data.Aggregate;

/// <summary>
///     Тест раздела (билет или тема) вместе с его вопросами.
/// </summary>
public interface IAggregateTest
{
    IReadOnlyList<Question> Questions { get; }
}

public record AggregateTicket : Ticket, IAggregateTest
{
    public IReadOnlyList<Question> Questions { get; set; } = [];
}

public record AggregateTheme : Theme, IAggregateTest
{
    public IReadOnlyList<Question> Questions { get; set; } = [];
}
