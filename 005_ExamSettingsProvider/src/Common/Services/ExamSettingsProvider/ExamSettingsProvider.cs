/*
 * Reads exam settings from a JSON file embedded in the executing assembly, grouped by product
 * type, and keeps only the list for the product type reported by ProtectionWrapper. The
 * constructor deserializes first, then initializes the wrapper and selects that list. Any failure
 * during selection, including an empty list, is logged and rethrown as
 * UnauthorizedAccessException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorleria.NetExam.Common.Enums;
using NLog;

namespace Dorleria.NetExam.Common.Services.ExamSettingsProvider;

public class ExamSettingsProvider : IExamSettingsProvider
{
    private readonly Logger m_logger = LogManager.GetCurrentClassLogger();

    public ExamSettingsProvider()
    {
        // Loading runs outside the try, so a missing resource or malformed JSON surfaces as its
        // own exception, unwrapped and unlogged.
        var examsSettings = LoadFromResource()!;
        
        try
        {
            ProtectionWrapper.EnsureInitialized();
            
            // A product type absent from the dictionary throws KeyNotFoundException, which the
            // catch below wraps like the empty-list case.
            AvailableSettings = examsSettings[ProtectionWrapper.ProductType];

            if (AvailableSettings.Count == 0)
            {
                throw new UnauthorizedAccessException();
            }
        }
        catch (Exception ex)
        {
            m_logger.Error(ex);
            throw new UnauthorizedAccessException("Failed to load exam settings", ex);
        }
    }

    public IReadOnlyList<ExamSettings> AvailableSettings { get; }

    private Dictionary<EProductType, List<ExamSettings>> LoadFromResource()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceName = FindResourceName("exam_settings.json");

        using var stream = assembly.GetManifestResourceStream(resourceName)
                           ?? throw new FileNotFoundException($"Embedded resource {resourceName} not found");

        // The string enum converter lets enum values in the JSON be written as names.
        var options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() },
        };

        using var reader = new StreamReader(stream);
        return JsonSerializer.Deserialize<Dictionary<EProductType, List<ExamSettings>>>(
            reader.ReadToEnd(), options);
    }

    private static string FindResourceName(string fileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resources = assembly.GetManifestResourceNames();

        foreach (var resource in resources)
        {
            // A case-insensitive suffix match accepts any namespace prefix; the first matching
            // name wins.
            if (resource.EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
            {
                return resource;
            }
        }

        throw new FileNotFoundException($"Resource {fileName} was not found in assembly.");
    }
}
