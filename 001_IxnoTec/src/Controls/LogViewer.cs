/*
 * Turns each logged message into one timestamped paragraph at the end of a read-only rich text box
 * and scrolls it into view. The message's StringStyleEnum value picks the weight, size, colour or
 * slant of that paragraph.
 */
using IxnoTec;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace XceedControlsNET.controls
{
    /// <summary>
    /// Read-only log of the Sync and RFID panels. WriteLine may be called from any thread: the
    /// line is handed to the control's dispatcher.
    /// </summary>
    public class LogViewer : RichTextBox
    {
        public LogViewer()
        {
            IsReadOnly = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // A new RichTextBox starts with one empty paragraph, so without this clear the first
            // logged line would sit below a blank line.
            Document.Blocks.Clear();
        }

        public void WriteLine(string text, StringStyleEnum style)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The time is taken when the dispatcher runs this callback, not when WriteLine was
                // called, so a busy UI thread can delay it. A message "Sync done" at 14:05:09
                // becomes "14:05:09  Sync done".
                var run = new Run(DateTime.Now.ToString("HH:mm:ss") + "  " + text);
                // Any style without a case here keeps the control's default font and colour.
                switch (style)
                {
                    case StringStyleEnum.label:
                        run.FontWeight = FontWeights.Bold;
                        break;
                    case StringStyleEnum.header1:
                        run.FontWeight = FontWeights.Bold;
                        // Header sizes scale from the control's own FontSize: 12 becomes 15.6.
                        run.FontSize = FontSize * 1.3;
                        break;
                    case StringStyleEnum.errorHeader:
                        run.FontWeight = FontWeights.Bold;
                        run.FontSize = FontSize * 1.3;
                        run.Foreground = Brushes.Red;
                        break;
                    case StringStyleEnum.errorText:
                        run.Foreground = Brushes.Red;
                        break;
                    case StringStyleEnum.stats:
                        run.Foreground = Brushes.SteelBlue;
                        run.FontStyle = FontStyles.Italic;
                        break;
                }
                // A zero margin drops WPF's default paragraph spacing, so the lines stack tightly.
                Document.Blocks.Add(new Paragraph(run) { Margin = new Thickness(0) });
                ScrollToEnd();
            });
        }

        public void Clear()
        {
            // Unlike WriteLine, this runs on the calling thread, so it must be called on the UI
            // thread. Lines that WriteLine has already queued still appear after it.
            Document.Blocks.Clear();
        }
    }
}
