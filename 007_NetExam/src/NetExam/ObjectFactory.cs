/*
 * Static access point to a Unity container that resolves objects by type and injects dependencies
 * into existing instances; Container must be set first.
 */
using Microsoft.Practices.Unity;

namespace NetExam
{
    static class ObjectFactory
    {
        [Dependency]
        public static IUnityContainer Container { get; set; }

        public static TObject Resolve<TObject>() => Container.Resolve<TObject>();

        public static T BuildUp<T>(T instance) where T : class
        {
            Container.BuildUp(instance);
            return instance;
        }
    }
}
