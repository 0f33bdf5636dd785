using Dorleria.NetExam.Common;
using Dorleria.NetExam.Common.Enums;
using Dorleria.NetExam.Common.Services.ExamSettingsProvider;
using Xunit;

namespace NetExam.Tests.Common;

/// <summary>The licence check at start (job 1): no protection key, no licence.</summary>
public sealed class LicenceTests
{
    [Fact]
    public void HasFeatureRefusesWithoutAKey()
    {
        Assert.False(ProtectionWrapper.HasFeature([(int)EProductType.Default, (int)EProductType.Gims]));
        Assert.Throws<UnauthorizedAccessException>(ProtectionWrapper.EnsureInitialized);
    }

    /// <summary>The exam settings are read from the embedded file, then refused for want of a licence.</summary>
    [Fact]
    public void ExamSettingsAreRefusedWithoutAKey()
    {
        var e = Assert.Throws<UnauthorizedAccessException>(() => new ExamSettingsProvider());
        Assert.IsType<UnauthorizedAccessException>(e.InnerException);
    }
}
