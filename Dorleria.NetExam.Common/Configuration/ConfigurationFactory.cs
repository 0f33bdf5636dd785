// Own code (missing in the first commit): picks the product from the protection key's feature. Without a key it is
// the driving-school product, whose licence check (ApplicationBootstrapper.HasFeature) then refuses to start.
using Dorleria.NetExam.Common.Enums;

namespace Dorleria.NetExam.Common
{
    public static class ConfigurationFactory
    {
        public static IProductConfiguration GetConfigurationByFeature() =>
            ProtectionWrapper.HasFeature(new[] { (int)EProductType.Gims })
                ? new WeltetorProductConfiguration()
                : new DefaultConfiguration();
    }
}
