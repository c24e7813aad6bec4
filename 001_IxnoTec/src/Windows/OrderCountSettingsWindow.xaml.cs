using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for OrderCountSettingsWindow.xaml
    /// </summary>
    public partial class OrderCountSettingsWindow : Window
    {
        public bool Result { get; private set; } = false;
        public int OrderCount { get; private set; }

        public OrderCountSettingsWindow(int currentOrderCount)
        {
            InitializeComponent();
            OrderCount = currentOrderCount;
            OrderCountTextBox.Text = currentOrderCount.ToString();
        }

        private void DecreaseBtn_Click(object sender, RoutedEventArgs e)
        {
            int currentValue = ParseOrderCount(OrderCountTextBox.Text);
            // Steps are clamped to the same 1 to 999 range that ParseOrderCount enforces, so the
            // buttons never step past either bound.
            currentValue = Math.Max(1, currentValue - 1);
            OrderCountTextBox.Text = currentValue.ToString();
        }

        private void IncreaseBtn_Click(object sender, RoutedEventArgs e)
        {
            int currentValue = ParseOrderCount(OrderCountTextBox.Text);
            currentValue = Math.Min(999, currentValue + 1);
            OrderCountTextBox.Text = currentValue.ToString();
        }

        private void OrderCountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only allow numeric input
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void OrderCountTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validate and clean up the input
            int value = ParseOrderCount(OrderCountTextBox.Text);
            // Rewriting the text fires TextChanged again, but the second pass finds the text
            // already canonical, so it stops there. Example: "0005" becomes "5" and "1500" becomes
            // "999". An empty box is left empty while a new count is typed; OK reads it as 1.
            if (OrderCountTextBox.Text.Length > 0 && value.ToString() != OrderCountTextBox.Text)
            {
                OrderCountTextBox.Text = value.ToString();
                // Setting Text moves the caret to the start, so it is put back at the end for
                // continued typing.
                OrderCountTextBox.CaretIndex = OrderCountTextBox.Text.Length;
            }
        }

        private int ParseOrderCount(string text)
        {
            // Unparsable or empty text, including values beyond the int range, falls back to 1.
            if (!int.TryParse(text, out int value))
                value = 1;

            // Ensure the value is within valid range
            if (value < 1) value = 1;
            if (value > 999) value = 999;

            return value;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // OrderCount keeps the constructor value unless OK is pressed, so callers should check
            // Result first.
            OrderCount = ParseOrderCount(OrderCountTextBox.Text);
            Result = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
