// Stand-in for the maker's Dorleria.Toolkit.WPF (not public): WatermarkComboBoxBehavior, the hint of an empty combo box.
using System.Windows;
using System.Windows.Controls;

namespace Dorleria.Toolkit.WPF.Controls.Behaviors
{
    /// <summary>Shows Label as the combo box's tool tip while nothing is selected.</summary>
    public static class WatermarkComboBoxBehavior
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached(
            "Label", typeof(string), typeof(WatermarkComboBoxBehavior), new PropertyMetadata(null, (d, e) => Update(d as ComboBox)));

        public static string GetLabel(DependencyObject element) => (string)element.GetValue(LabelProperty);

        public static void SetLabel(DependencyObject element, string value) => element.SetValue(LabelProperty, value);

        private static void Update(ComboBox comboBox)
        {
            if (comboBox == null) return;
            comboBox.SelectionChanged -= OnSelectionChanged;
            comboBox.SelectionChanged += OnSelectionChanged;
            OnSelectionChanged(comboBox, null);
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            comboBox.ToolTip = comboBox.SelectedItem == null ? GetLabel(comboBox) : null;
        }
    }
}
