/*
 * Shows one Ticket bound as the DataContext and turns its delete and edit button clicks into
 * request events that carry that ticket, leaving the actual deletion or editing to subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit.Patterns.EventAggregator;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    ///     Interaction logic for MyTestSubItemControl.xaml
    /// </summary>
    public partial class MyTestSubItemControl : UserControl
    {
        public MyTestSubItemControl() => this.InitializeComponent();

        public string ThemeName
        {
            // Falls back to an empty string when no Ticket is bound.
            get => this.DataContext is Ticket ticket ? ticket.Name : string.Empty;
        }

        /// <summary>
        /// Reports read-only when no Ticket is bound, so only a bound ticket can report false.
        /// </summary>
        public bool IsReadOnly => !(this.DataContext is Ticket ticket) || ticket.IsReadOnly;

        public event EventHandler<DataEventArgs<Ticket>> SubItemDeletingRequested;

        private void BtnDel_OnClick(object sender, RoutedEventArgs e)
        {
            // The payload is null if the DataContext is not a Ticket, and nothing is raised when
            // there are no subscribers.
            SubItemDeletingRequested?.Invoke(this, new DataEventArgs<Ticket>(this.DataContext as Ticket));
        }

        public event EventHandler<DataEventArgs<Ticket>> SubItemEditingRequested;

        private void BtnEdit_OnClick(object sender, RoutedEventArgs e)
        {
            SubItemEditingRequested?.Invoke(this, new DataEventArgs<Ticket>(this.DataContext as Ticket));
        }
    }
}
