/*
 * An empty marker attribute that can be placed on any code element.
 */
using System;

namespace Dorleria.NetExam.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }
}
