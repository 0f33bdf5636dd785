/*
 * Code-behind for a test settings control with three jobs: it exposes the width of its first grid
 * column as a dependency property, it collapses expanders when they become disabled, and it copies
 * the ship type and ship region list box selections into the GimsClientTestSettingsViewModel found
 * in its DataContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.ViewModels;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Controls.Tests
{
    public partial class GimsClientTestSettingsView
    {
        public GimsClientTestSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is Auto, so the first column sizes to its content unless a parent sets a
        /// width.
        /// </summary>
        public static readonly DependencyProperty FirstColumnWidthProperty = DependencyProperty.Register(
            nameof(FirstColumnWidth), typeof(GridLength), typeof(GimsClientTestSettingsView), new PropertyMetadata(GridLength.Auto));

        public GridLength FirstColumnWidth
        {
            get { return (GridLength)GetValue(FirstColumnWidthProperty); }
            set { SetValue(FirstColumnWidthProperty, value); }
        }


        private void Expander_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Expander expander)
            {
                // A disabled expander is forced closed, while an enabled one keeps its current
                // state, so re-enabling never reopens it by itself.
                expander.IsExpanded = expander.IsEnabled ? expander.IsExpanded : expander.IsEnabled;
            }
        }

        private void LbShipGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is GimsClientTestSettingsViewModel viewModel)
            {
                // A change in either list copies both selections, so the view model always gets a
                // consistent pair; selected items must be Group objects or Cast throws, and a
                // DataContext of another type is ignored.
                viewModel.SelectedShipTypes = lbShipTypes.SelectedItems.Cast<Group>().ToList();
                viewModel.SelectedShipRegions = lbShipRegions.SelectedItems.Cast<Group>().ToList();
            }
        }

      
    }
}
