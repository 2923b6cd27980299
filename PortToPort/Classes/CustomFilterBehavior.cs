using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PortToPort.Model;
using Telerik.Windows.Controls;

namespace PortToPort.Classes
{
    /// <summary>
    /// Filters a ports grid to the ports whose names and/or country names contain, or start with,
    /// the text of the search box attached to it (CustomFilterBehavior.TextBox on the grid).
    /// </summary>
    public static class CustomFilterBehavior
    {
        public static readonly DependencyProperty TextBoxProperty =
            DependencyProperty.RegisterAttached("TextBox", typeof(TextBox), typeof(CustomFilterBehavior), new PropertyMetadata(null, OnTextBoxChanged));

        private static readonly List<RadGridView> _grids = new List<RadGridView>();
        private static bool _useContains = true;

        public static void SetTextBox(DependencyObject element, TextBox value)
        {
            element.SetValue(TextBoxProperty, value);
        }

        /// <summary>
        /// Switches every attached grid between contains and starts-with and filters again.
        /// </summary>
        public static void TriggerFilterReevaluation(bool useContains)
        {
            _useContains = useContains;
            _grids.ForEach(grid => grid.Items.Refresh());
        }

        private static void OnTextBoxChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            RadGridView grid = (RadGridView)element;
            TextBox textBox = (TextBox)e.NewValue;
            _grids.Add(grid);
            // The grid's item collection keeps its filter when the ItemsSource is replaced.
            grid.Items.Filter = item => Matches((Port)item, textBox.Text);
            textBox.TextChanged += (sender, args) => grid.Items.Refresh();
        }

        private static bool Matches(Port port, string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;

            // FilterName and FilterCountry are lower case.
            string filterText = text.ToLower();
            return _useContains
                ? port.FilterName.Contains(filterText) || port.FilterCountry.Contains(filterText)
                : port.FilterName.StartsWith(filterText) || port.FilterCountry.StartsWith(filterText);
        }
    }
}
