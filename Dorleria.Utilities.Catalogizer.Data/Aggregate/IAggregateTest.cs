namespace Dorleria.Utilities.Catalogizer.Data.Aggregate;

/// <summary>
///     Тест раздела (билет или тема) вместе с его вопросами.
/// </summary>
public interface IAggregateTest
{
    IReadOnlyList<Question> Questions { get; }
}
