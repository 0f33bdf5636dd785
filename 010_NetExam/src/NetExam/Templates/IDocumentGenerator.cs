/*
 * Declares one step that appends generated content to a WPF FixedDocument passed in by the caller.
 */
using System.Windows.Documents;

namespace Dorleria.NetExam.Templates
{
    internal interface IDocumentGenerator
    {
        void AppendToDocument(FixedDocument doc);
    }
}
