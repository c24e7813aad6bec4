// Stand-in for MahApps.Metro.Controls (ToggleSwitch, DateTimePicker), which no registry here
// serves, with only the members IxnoTec calls.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// MahApps' ToggleSwitch does not derive from CheckBox and has IsOn as its own dependency
    /// property; here IsOn is only a plain property over the inherited IsChecked, so it cannot be a
    /// binding target.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public bool IsOn
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }

    /// <summary>
    /// A text box for a date and time; an empty box is no date.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        private DateTime? _selectedDateTime;

        public DateTime? SelectedDateTime
        {
            get => _selectedDateTime;
            set
            {
                var oldValue = _selectedDateTime;
                _selectedDateTime = value;
                DateTime? shown = DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed) ? parsed : null;
                if (shown != value)
                {
                    Text = value.HasValue ? value.Value.ToString("g", CultureInfo.CurrentCulture) : string.Empty;
                }
                if (oldValue != value)
                {
                    SelectedDateTimeChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, value));
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<DateTime?>? SelectedDateTimeChanged;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text))
            {
                SelectedDateTime = null;
            }
            else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed))
            {
                SelectedDateTime = parsed;
            }
        }
    }
}
