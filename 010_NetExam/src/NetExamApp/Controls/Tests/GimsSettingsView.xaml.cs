/*
 * Code-behind for a test settings control that keeps the watermark prompts of three combo boxes in
 * step with a GimsTestSettingsViewModel. When the DataContext becomes such a view model, the
 * control subscribes to its PropertyChanged event and refreshes the watermarks at once. After
 * that, any property change refreshes them again. It also closes expanders when they are disabled
 * and copies the ship type and region list selections into the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.WPF.Controls.Behaviors;
using Dorleria.Toolkit.WPF.Localization;
using RalveVex.SharedDTO;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
	public partial class GimsSettingsView
	{
		public GimsSettingsView()
		{
			InitializeComponent();
		}

		private void GimsSettingsView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var viewModel = DataContext as GimsTestSettingsViewModel;
			if (viewModel == null)
			{
				return;
			}
			// The handler ignores the property name, so every change on the view model re-runs
			// UpdateWatermarks.
			viewModel.PropertyChanged += VmOnPropertyChanged;
			UpdateWatermarks();
		}

		private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateWatermarks();
		}

		private void UpdateWatermarks()
		{
			var viewModel = DataContext as GimsTestSettingsViewModel;
			if (viewModel == null)
			{
				return;
			}

			// In individual testing all three prompts are set to empty text and the method stops,
			// so no selection hint is shown.
			if (viewModel.IsIndividualTesting)
			{
				WatermarkComboBoxBehavior.SetLabel(cbShipTypesTests, "");
				WatermarkComboBoxBehavior.SetLabel(cbRegionTypesTests, "");
				WatermarkComboBoxBehavior.SetLabel(cbUserTests, "");
				return;
			}
			// Both prompt texts are rebuilt on each call from a resource ID and a default text.
			var selectTestWatermark = new LocalizableString() { ResourceID = "Common.SelectTestWatermark", DefaultValue = "Выберите тест" }.ToString();
			var selectThemeWatermark = new LocalizableString() { ResourceID = "Common.SelectThemeWatermark", DefaultValue = "Выберите тему" }.ToString();
			
			WatermarkComboBoxBehavior.SetLabel(cbUserTests, selectTestWatermark);
			// Theme-block testing prompts for a theme in the ship type and region boxes, and every
			// other testing type prompts for a test; the user tests box always prompts for a test.
			if (viewModel.SelectedTestingType.Type == ETestTypes.ThemeBloks)
			{
				// Знания
				WatermarkComboBoxBehavior.SetLabel(cbShipTypesTests, selectThemeWatermark);
				WatermarkComboBoxBehavior.SetLabel(cbRegionTypesTests, selectThemeWatermark);
			}
			else
			{
				WatermarkComboBoxBehavior.SetLabel(cbShipTypesTests, selectTestWatermark);
				WatermarkComboBoxBehavior.SetLabel(cbRegionTypesTests, selectTestWatermark);
			}
		}

		private void Expander_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (sender is Expander expander)
			{
				expander.IsExpanded = expander.IsEnabled ? expander.IsExpanded : expander.IsEnabled;
			}
		}

		private void LbShipGroups_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (DataContext is GimsTestSettingsViewModel viewModel)
			{
				// Both selections are copied whenever either list changes; items must be Group
				// objects for Cast to succeed.
				viewModel.SelectedShipTypes = lbShipTypes.SelectedItems.Cast<Group>().ToList();
				viewModel.SelectedShipRegions = lbShipRegions.SelectedItems.Cast<Group>().ToList();
			}
		}
	}
}
