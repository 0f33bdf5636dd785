/*
 * Maps a client testing status to a Visibility, showing elements only once testing has ended.
 * IsInverted swaps the result, so one converter can drive both "finished" and "still running"
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Catel.MVVM.Converters;
using Dorleria.NetExam.Common;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Converters
{
    public class ExamCompleteByClientStatus : ValueConverterBase
    {
        public bool IsInverted
        {
            get;
            set;
        }

        protected override object Convert(object value, Type targetType, object parameter)
        {
            // Any value that is not a ClientTestingStatus gets boolean true here, not a
            // Visibility.
            if (!(value is ClientTestingStatus))
                return true;

            ClientTestingStatus status = (ClientTestingStatus)value;
           
            bool isCompleteTestingStatus = _completeTestingStatuses.Contains(status);
                
            // For example, Missed is in the set, so it gives Visible, or Collapsed when inverted.
            if(IsInverted)
            {
                isCompleteTestingStatus = !isCompleteTestingStatus;
            }
            return isCompleteTestingStatus ? Visibility.Visible : Visibility.Collapsed;
        }

        //exam end statuses
        static HashSet<ClientTestingStatus> _completeTestingStatuses =
          new HashSet<ClientTestingStatus>
          {
               ClientTestingStatus.Complete,
               ClientTestingStatus.Missed,
               ClientTestingStatus.SkippedOnStart
          };
    }
}
