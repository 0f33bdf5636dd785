using System.Reflection;
using System.Runtime.Serialization;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Common.Enums;
using Dorleria.NetExam.Common.Services.ExamSettingsProvider;
using Xunit;

namespace NetExam.Tests.Common;

/// <summary>The licence check at start: no protection key, no licence.</summary>
public sealed class LicenceTests
{
    [Fact]
    public void HasFeatureRefusesWithoutAKey()
    {
        // The tests run with no protection key, so both product types are refused.
        Assert.False(ProtectionWrapper.HasFeature([(int)EProductType.Default, (int)EProductType.Gims]));
        Assert.Throws<UnauthorizedAccessException>(ProtectionWrapper.EnsureInitialized);
    }

    /// <summary>The exam settings are read from the embedded file, then refused for want of a licence.</summary>
    [Fact]
    public void ExamSettingsAreRefusedWithoutAKey()
    {
        var e = Assert.Throws<UnauthorizedAccessException>(() => new ExamSettingsProvider());
        // The inner exception is the licence refusal that comes after the settings are read.
        Assert.IsType<UnauthorizedAccessException>(e.InnerException);

        // with a key, the provider takes the entry of the key's product from the file
        var provider = FormatterServices.GetUninitializedObject(typeof(ExamSettingsProvider));
        var settings = (Dictionary<EProductType, List<ExamSettings>>)typeof(ExamSettingsProvider)
            .GetMethod("LoadFromResource", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(provider, null);
        // Every product type must have an entry in the file.
        Assert.All(Enum.GetValues(typeof(EProductType)).Cast<EProductType>(), product => Assert.NotEmpty(settings[product]));
    }
}
