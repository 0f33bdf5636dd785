/*
 * Exports one student's archived exam and its testing blocks to Excel or Wordpad; IsExporting is a
 * flag callers can read and set.
 */
using System.Collections.Generic;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.TestGenerator;

namespace Dorleria.NetExam.Service
{
    public interface IReportExporter
    {
        bool IsExporting { get; set; }

        void ExportToExcel(ExamArchiveEntry examArchive, Student curStudent, IList<TestingBlock> testingBlocks);

        void ExportToWordpad(ExamArchiveEntry examArchive, Student curStudent, IList<TestingBlock> testingBlocks);
    }
}
