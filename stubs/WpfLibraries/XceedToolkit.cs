// Stand-in for Xceed.Wpf.Toolkit (IntegerUpDown, DecimalUpDown), which no registry here serves:
// a text box whose Text and Value stay in step, with only the members IxnoTec calls.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public abstract class NumericUpDown<T> : TextBox where T : struct, IComparable<T>
    {
        private T? _value;

        /// <summary>A value below Minimum is raised to it.</summary>
        public T Minimum { get; set; }

        public T? Value
        {
            get => _value;
            set
            {
                var newValue = value.HasValue && value.Value.CompareTo(Minimum) < 0 ? Minimum : value;
                var oldValue = _value;
                _value = newValue;
                // The text is rewritten only when it does not already read as the value, so
                // "27." stays while it is typed.
                T? shown = TryParse(Text, out var parsed) ? parsed : null;
                if (!Nullable.Equals(shown, newValue))
                {
                    Text = newValue.HasValue ? Convert.ToString(newValue.Value, CultureInfo.CurrentCulture) : string.Empty;
                }
                if (!Nullable.Equals(oldValue, newValue))
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
                }
            }
        }

        /// <summary>Old and new value boxed as T, or null for an empty box.</summary>
        public event RoutedPropertyChangedEventHandler<object>? ValueChanged;

        protected NumericUpDown(T minimum)
        {
            Minimum = minimum;
        }

        protected abstract bool TryParse(string text, out T value);

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (TryParse(Text, out var parsed))
            {
                Value = parsed;
            }
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        public IntegerUpDown() : base(int.MinValue) { }

        protected override bool TryParse(string text, out int value) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
    }

    public class DecimalUpDown : NumericUpDown<decimal>
    {
        public DecimalUpDown() : base(decimal.MinValue) { }

        protected override bool TryParse(string text, out decimal value) =>
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
    }
}
