/*
 * Copies one stream into another while a long-operation view model shows percentage progress. The
 * view model is either supplied by the caller or belongs to a status window opened and closed
 * here.
 */
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Threading;
using System.Xml.Serialization;
using NetExam.Forms;
using NetExam.Forms.ViewModels;

namespace NetExam
{
    static class StreamExtensions
    {
        public static void CopyToWithUI(this Stream source, Stream target, LocalizableString text = null, LongOperationViewModel longOperationViewModel = null)
        {
            bool hasOwnUI = longOperationViewModel == null;
            var longOpViewModel = longOperationViewModel ?? LongOperationStatusWindow.ShowLongOperationWindow();
            longOpViewModel.ShowAfter = TimeSpan.Zero;
            longOpViewModel.Text = (text ?? LocalizableString.Create("Database.Backup", "Копирование данных...")).ToString(LocalizationService.Instance);

            // For a GZipStream, progress is read from its underlying stream, because a GZipStream
            // does not report Length or Position itself.
            var dataStream = (source as GZipStream).Return(x => x.BaseStream)
                             ?? source;
            double length = dataStream.Length;
            // The timer polls Position every 100 ms, starting after 50 ms, and stores a 0–1
            // fraction; 512 of 2048 bytes gives 0.25. Disposing the timer stops the polling.
            using (new Timer(state => longOpViewModel.Percentage = (double)(dataStream.Position) / (double)length, null, 50, 100))
            {
                try
                {
                    source.CopyTo(target);
    }
                finally
                {
                    // Only a window opened here is closed; a view model supplied by the caller
                    // stays open.
                    if (hasOwnUI)
                    {
                        longOpViewModel.Close();
    }
        }
            }
        }
    }
}
