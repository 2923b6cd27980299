// Stand-in for Telerik UI for WPF (buttons, tool bar, label, busy indicator, inputs, themes): the vendor's packages are not served.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadToggleButton : ToggleButton
    {
    }

    /// <summary>
    /// Its drop-down is the RadContextMenu attached with EventName="Click".
    /// </summary>
    public class RadDropDownButton : Button
    {
    }

    public class RadToolBar : ToolBar
    {
    }

    public class RadToolBarSeparator : Separator
    {
    }

    public class Label : System.Windows.Controls.Label
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    /// <summary>
    /// Shows its content with a veil and a running progress bar over it while IsBusy is set.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false));

        private static readonly ControlTemplate BusyTemplate = MakeTemplate();

        public RadBusyIndicator()
        {
            Template = BusyTemplate;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private static ControlTemplate MakeTemplate()
        {
            var veilBrush = new SolidColorBrush(Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
            veilBrush.Freeze();
            var veil = new FrameworkElementFactory(typeof(Border));
            veil.SetValue(Border.BackgroundProperty, veilBrush);
            veil.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(IsBusy))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var bar = new FrameworkElementFactory(typeof(ProgressBar));
            bar.SetValue(ProgressBar.IsIndeterminateProperty, true);
            bar.SetValue(FrameworkElement.WidthProperty, 120.0);
            bar.SetValue(FrameworkElement.HeightProperty, 14.0);
            veil.AppendChild(bar);
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(veil);
            return new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = root };
        }
    }

    /// <summary>
    /// DatePicker that also raises SelectionChanged whenever SelectedDate changes, by the user or in code.
    /// Culture picks the display language; WPF's DatePicker shows that language's own short date pattern.
    /// </summary>
    public class RadDatePicker : DatePicker
    {
        private CultureInfo _culture;

        public event SelectionChangedEventHandler SelectionChanged;

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                Language = XmlLanguage.GetLanguage(value.IetfLanguageTag);
            }
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            SelectionChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Text box holding a date and time, shown and read in Culture's short date and short time
    /// patterns. Text that does not parse is dropped and the last value shown again.
    /// </summary>
    public class RadDateTimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register(nameof(SelectedValue), typeof(DateTime?), typeof(RadDateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RadDateTimePicker)d).ShowValue()));

        private CultureInfo _culture = CultureInfo.CurrentCulture;

        public DateTime? SelectedValue
        {
            get { return (DateTime?)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public CultureInfo Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                ShowValue();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            base.OnKeyDown(e);
        }

        private string Shown
        {
            get
            {
                string pattern = _culture.DateTimeFormat.ShortDatePattern + " " + _culture.DateTimeFormat.ShortTimePattern;
                return SelectedValue?.ToString(pattern, _culture) ?? string.Empty;
            }
        }

        private void Commit()
        {
            // Unedited text is left alone, so the seconds the pattern does not show are kept.
            if (IsReadOnly || Text == Shown)
                return;
            if (Text.Trim().Length == 0)
                SelectedValue = null;
            else if (DateTime.TryParse(Text, _culture, DateTimeStyles.None, out DateTime value))
                SelectedValue = value;
            ShowValue();
        }

        private void ShowValue()
        {
            Text = Shown;
        }
    }

    /// <summary>
    /// Text box with spin buttons (and the Up/Down keys) for a number of at least Minimum, shown
    /// with NumberDecimalDigits decimals. An empty box gives null.
    /// </summary>
    public class RadNumericUpDown : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadNumericUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((RadNumericUpDown)d).ShowValue()));

        private readonly TextBox _box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private int _numberDecimalDigits = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalDigits;

        public RadNumericUpDown()
        {
            Focusable = false;
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7 };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7 };
            up.Click += (s, e) => Spin(1);
            down.Click += (s, e) => Spin(-1);
            var buttons = new UniformGrid { Columns = 1, Width = 16 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_box);
            Content = panel;
            _box.LostKeyboardFocus += (s, e) => Commit();
            _box.PreviewKeyDown += BoxPreviewKeyDown;
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum { get; set; } = double.MinValue;

        public int NumberDecimalDigits
        {
            get { return _numberDecimalDigits; }
            set
            {
                if (_numberDecimalDigits == value)
                    return;
                _numberDecimalDigits = value;
                ShowValue();
            }
        }

        private void BoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            else if (e.Key == Key.Up)
                Spin(1);
            else if (e.Key == Key.Down)
                Spin(-1);
            else
                return;
            e.Handled = true;
        }

        private void Spin(int step)
        {
            Commit();
            Value = Math.Max(Minimum, (Value ?? 0) + step);
        }

        private string Shown => Value?.ToString("N" + _numberDecimalDigits, CultureInfo.CurrentCulture) ?? string.Empty;

        private void Commit()
        {
            // Unedited text is left alone, so the decimals that are not shown are kept.
            if (_box.Text == Shown)
                return;
            if (_box.Text.Trim().Length == 0)
                Value = null;
            else if (double.TryParse(_box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out double value))
                Value = Math.Max(Minimum, value);
            ShowValue();
        }

        private void ShowValue()
        {
            _box.Text = Shown;
        }
    }

    public class Theme
    {
    }

    public class Windows7Theme : Theme
    {
    }

    /// <summary>
    /// Only records the chosen themes: the stand-in controls keep the standard WPF look.
    /// </summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager), new PropertyMetadata(null));

        public static Theme ApplicationTheme { get; set; }

        public static void SetTheme(DependencyObject element, Theme value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// Nearest ancestor of type T, through the visual tree and, where that ends, the logical tree.
        /// </summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T found)
                    return found;
            }
            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
