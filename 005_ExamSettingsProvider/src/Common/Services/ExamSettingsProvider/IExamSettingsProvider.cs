/*
 * Contract exposing the read-only exam settings for the current product type.
 */
using System.Collections.Generic;
using Dorleria.NetExam.Common.Enums;

namespace Dorleria.NetExam.Common.Services.ExamSettingsProvider;

public interface IExamSettingsProvider
{
    IReadOnlyList<ExamSettings> AvailableSettings { get; }
}
