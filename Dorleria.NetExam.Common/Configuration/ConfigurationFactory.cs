/*
 * Chooses the product configuration from the protection key: Weltetor settings when any attached
 * key licenses Gims, otherwise the default ones.
 */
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
