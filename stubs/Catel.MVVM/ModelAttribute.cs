// Stand-in for Catel.MVVM 4 (not served), without WPF: ModelAttribute.
using System;

namespace Catel.MVVM
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ModelAttribute : Attribute
    {
    }
}
