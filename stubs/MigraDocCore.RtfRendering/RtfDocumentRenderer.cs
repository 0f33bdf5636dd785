// Stand-in for MigraDoc.RtfRendering.RtfDocumentRenderer (MigraDoc 1.3x), which MigraDocCore lacks: paragraphs, formatted text and tables as RTF.
using System.Collections.Generic;
using System.IO;
using System.Text;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace MigraDocCore.RtfRendering
{
    public class RtfDocumentRenderer
    {
        private readonly List<Color> m_colors = new List<Color>();

        /// <summary>Writes the document to the stream as RTF and closes the stream.</summary>
        public void Render(Document document, Stream stream, string workingDirectoryName)
        {
            // workingDirectoryName is ignored in this stub, where MigraDoc uses it to find image
            // files. Images are not rendered here at all. Only paragraphs and tables in section
            // bodies are written, so headers, footers, page setup and styles are dropped.
            m_colors.Clear();
            var body = new StringBuilder();
            foreach (Section section in document.Sections)
            {
                foreach (DocumentObject element in section.Elements)
                {
                    WriteBlock(element, body, false);
                }
            }

            using (var writer = new StreamWriter(stream, Encoding.ASCII))
            {
                writer.Write(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}{\colortbl;");
                foreach (var color in m_colors)
                {
                    writer.Write($@"\red{color.R}\green{color.G}\blue{color.B};");
                }
                writer.Write("}\n");
                writer.Write(body.ToString());
                writer.Write("}");
            }
        }

        private void WriteBlock(DocumentObject element, StringBuilder rtf, bool inTable)
        {
            if (element is Paragraph paragraph)
            {
                rtf.Append(inTable ? @"\pard\intbl" : @"\pard");
                // Center is the only alignment honored here. Indents, spacing and the other
                // alignments that MigraDoc renders are dropped.
                if (paragraph.Format.Alignment == ParagraphAlignment.Center)
                {
                    rtf.Append(@"\qc");
                }
                rtf.Append(' ');
                WriteInlines(paragraph.Elements, rtf);
                rtf.Append(inTable ? " " : "\\par\n");
            }
            else if (element is Table table)
            {
                WriteTable(table, rtf);
            }
        }

        private void WriteTable(Table table, StringBuilder rtf)
        {
            foreach (Row row in table.Rows)
            {
                rtf.Append(@"\trowd");
                double right = 0;
                foreach (Column column in table.Columns)
                {
                    var width = column.Width.IsEmpty ? table.Columns.Width : column.Width;
                    right += width.IsEmpty ? Unit.FromCentimeter(2).Point : width.Point;
                    // Every cell gets single borders on all four sides whatever the table's
                    // Borders say. MergeRight and MergeDown are ignored, and a cell always fills
                    // exactly one column.
                    rtf.Append(@"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx").Append((int)(right * 20));
                }
                rtf.Append('\n');
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    foreach (DocumentObject element in row.Cells[i].Elements)
                    {
                        WriteBlock(element, rtf, true);
                    }
                    rtf.Append(@"\cell ");
                }
                rtf.Append("\\row\n");
            }
            rtf.Append(@"\pard ");
        }

        private void WriteInlines(ParagraphElements elements, StringBuilder rtf)
        {
            foreach (DocumentObject element in elements)
            {
                switch (element)
                {
                    case Text text:
                        Escape(text.Content, rtf);
                        break;
                    case FormattedText formatted:
                        rtf.Append('{');
                        // Bold and font color are the only formats honored here. Italic,
                        // underline, font name and size are dropped, unlike MigraDoc.
                        if (formatted.Bold)
                        {
                            rtf.Append(@"\b");
                        }
                        if (!formatted.Font.Color.IsEmpty)
                        {
                            rtf.Append(@"\cf").Append(ColorIndex(formatted.Font.Color));
                        }
                        rtf.Append(' ');
                        WriteInlines(formatted.Elements, rtf);
                        rtf.Append('}');
                        break;
                    case Character character:
                        WriteCharacter(character, rtf);
                        break;
                }
            }
        }

        private static void WriteCharacter(Character character, StringBuilder rtf)
        {
            var count = character.Count < 1 ? 1 : character.Count;
            for (int i = 0; i < count; i++)
            {
                switch (character.SymbolName)
                {
                    case SymbolName.Tab:
                        rtf.Append(@"\tab ");
                        break;
                    case SymbolName.LineBreak:
                        rtf.Append(@"\line ");
                        break;
                    case SymbolName.Blank:
                        rtf.Append(' ');
                        break;
                    default:
                        Escape(character.Char.ToString(), rtf);
                        break;
                }
            }
        }

        private int ColorIndex(Color color)
        {
            var index = m_colors.IndexOf(color);
            if (index < 0)
            {
                m_colors.Add(color);
                index = m_colors.Count - 1;
            }
            return index + 1;
        }

        private static void Escape(string text, StringBuilder rtf)
        {
            foreach (var c in text ?? string.Empty)
            {
                if (c == '\\' || c == '{' || c == '}')
                {
                    rtf.Append('\\').Append(c);
                }
                else if (c == '\n')
                {
                    rtf.Append(@"\line ");
                }
                else if (c > 127)
                {
                    rtf.Append(@"\u").Append((short)c).Append('?');
                }
                else
                {
                    rtf.Append(c);
                }
            }
        }
    }
}
