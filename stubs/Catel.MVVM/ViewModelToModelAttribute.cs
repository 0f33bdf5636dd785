// Stand-in for Catel.MVVM 4 (not served), without WPF: ViewModelToModelAttribute.
using System;

namespace Catel.MVVM
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ViewModelToModelAttribute : Attribute
    {
        public ViewModelToModelAttribute(string model, string property = "")
        {
            Model = model; Property = property;
        }

        public string Model { get; }
        public string Property { get; }
        public ViewModelToModelMode Mode { get; set; } = ViewModelToModelMode.TwoWay;
    }
}
