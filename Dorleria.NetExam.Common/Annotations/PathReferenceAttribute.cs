using System;

namespace Dorleria.NetExam.Annotations
{
    /// <summary>Marks a parameter as a path to a file or folder (the base of the ASP.NET MVC view attributes).</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
    }
}
