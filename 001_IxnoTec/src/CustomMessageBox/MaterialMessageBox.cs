/*
 * Static helpers that build a MessageBoxWindow, colour its title strip and border by message kind,
 * show it modally and dispose it. Every method follows the same order: it fills text and brushes
 * in an object initializer, mirrors the layout when isRTL is set, asks focus for the OK button,
 * then blocks in ShowDialog. The Show overloads let any exception reach the caller. The error,
 * warning and cancel variants catch all exceptions and fall back to the standard WPF MessageBox.
 * The ShowWithCancel variants do not collapse the Cancel button, and they reduce the window's
 * Result to OK or Cancel.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace IxnoTec.CustomMessageBox
{
    /// <summary>
    /// Material MessageBox with ShowError and ShowWarning methods
    /// </summary>
    public sealed class MaterialMessageBox
    {
        /// <summary>
        /// Default caption, used as both the window title and the title text block when no title is
        /// passed.
        /// </summary>
        private const string MessageBoxTitle = "Message";

        /// <summary>
        /// Show(message) Message; TitleBackground: Blue; Border:Blue;
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isRTL"></param>
        public static void Show(string message, bool isRTL = false)
        {
            using MessageBoxWindow window = new()
            {
                Title = MessageBoxTitle,
                TxtTitle = { Text = MessageBoxTitle },
                TxtMessage = { Text = message },
                TitleBackgroundPanel = { Background = new SolidColorBrush(Color.FromRgb(3, 169, 244)) },
                BorderBrush = new SolidColorBrush(Color.FromRgb(3, 169, 244)),
                BtnCancel = { Visibility = Visibility.Collapsed }
            };

            // The layout flips only when isRTL is true; otherwise the window keeps the
            // FlowDirection it already has.
            if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
            // Focus is requested before ShowDialog because ShowDialog does not return until the
            // window is closed.
            window.BtnOk.Focus();
            // ShowDialog blocks until the window closes; the using declaration then disposes the
            // window when the method ends.
            window.ShowDialog();
        }

        /// <summary>
        /// Show(message, title) Message; TitleBackground: Blue; Border:Blue;
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="isRTL"></param>
        public static void Show(string message, string title, bool isRTL = false)
        {
            using MessageBoxWindow window = new()
            {
                Title = title,
                TxtTitle = { Text = title },
                TxtMessage = { Text = message },
                TitleBackgroundPanel = { Background = new SolidColorBrush(Color.FromRgb(3, 169, 244)) },
                BorderBrush = new SolidColorBrush(Color.FromRgb(3, 169, 244)),
                BtnCancel = { Visibility = Visibility.Collapsed }
            };

            // Same flow as the single-argument Show; only the caption comes from title instead of
            // the default.
            if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
            window.BtnOk.Focus();
            window.ShowDialog();
        }

        /// <summary>
        /// ShowError(errorMessage) Error Message; TitleBackground: Red; Border: Red
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="isRTL"></param>
        public static void ShowError(string errorMessage, bool isRTL = false)
        {
            // The try covers window construction as well as display, so a failure in building or
            // showing the styled window falls through to the plain message box.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = "Error",
                    TxtTitle = { Text = "Error" },
                    TxtMessage = { Text = errorMessage },
                    TitleBackgroundPanel = { Background = Brushes.Red },
                    BorderBrush = Brushes.Red,
                    BtnCancel = { Visibility = Visibility.Collapsed }
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();
            }
            catch (Exception)
            {
                // The standard box gets only the message, with no caption and no red styling.
                MessageBox.Show(errorMessage);
            }
        }

        /// <summary>
        /// ShowError(errorMessage, title) Error Message; TitleBackground: Red; Border: Red
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="errorTitle"></param>
        /// <param name="isRTL"></param>
        public static void ShowError(string errorMessage, string errorTitle, bool isRTL = false)
        {
            // Same try-and-fallback shape as the one-argument ShowError; only the caption differs.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = errorTitle,
                    TxtTitle = { Text = errorTitle },
                    TxtMessage = { Text = errorMessage },
                    TitleBackgroundPanel = { Background = Brushes.Red },
                    BorderBrush = Brushes.Red,
                    BtnCancel = { Visibility = Visibility.Collapsed }
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();
            }
            catch (Exception)
            {
                // Unlike the warning overload with a title, this fallback passes only
                // errorMessage, so errorTitle is dropped.
                MessageBox.Show(errorMessage);
            }
        }

        /// <summary>
        /// ShowWarning(errorMessage) Warning Message; TitleBackground: Orange; Border:Orange;
        /// </summary>
        /// <param name="warningMessage"></param>
        /// <param name="isRTL"></param>
        public static void ShowWarning(string warningMessage, bool isRTL = false)
        {
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = "Warning",
                    TxtTitle = { Text = "Warning" },
                    TxtMessage = { Text = warningMessage },
                    TitleBackgroundPanel = { Background = Brushes.Orange },
                    BorderBrush = Brushes.Orange,
                    BtnCancel = { Visibility = Visibility.Collapsed }
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();
            }
            catch (Exception)
            {
                // The fallback shows only the warning text, with no caption.
                MessageBox.Show(warningMessage);
            }
        }

        /// <summary>
        /// ShowWarning(errorMessage) Warning Message; TitleBackground: Orange; Border:Orange;
        /// </summary>
        /// <param name="warningMessage"></param>
        /// <param name="warningTitle"></param>
        /// <param name="isRTL"></param>
        public static void ShowWarning(string warningMessage, string warningTitle, bool isRTL = false)
        {
            // Same as the one-argument ShowWarning except that the caller's title replaces the
            // fixed caption.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = warningTitle,
                    TxtTitle = { Text = warningTitle },
                    TxtMessage = { Text = warningMessage },
                    TitleBackgroundPanel = { Background = Brushes.Orange },
                    BorderBrush = Brushes.Orange,
                    BtnCancel = { Visibility = Visibility.Collapsed }
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();
            }
            catch (Exception)
            {
                // This fallback keeps the caller's title by passing warningTitle as the standard
                // box's caption.
                MessageBox.Show(warningMessage, warningTitle);
            }
        }

        /// <summary>
        /// Title: Message; black background, title background and border gray
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isRTL"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowWithCancel(string message, bool isRTL = false)
        {
            // BtnCancel is not collapsed here as it is in Show, so the Cancel button keeps its
            // default visibility; white text on a black content area with a gray frame marks this
            // variant.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = MessageBoxTitle,
                    TxtTitle = { Text = MessageBoxTitle, Foreground = Brushes.White },
                    TxtMessage = { Text = message, Foreground = Brushes.White },
                    MainContentControl = { Background = Brushes.Black },
                    TitleBackgroundPanel = { Background = Brushes.Gray },
                    BorderBrush = Brushes.Gray
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();

                // Any Result other than OK, including the value left when the window is closed
                // without pressing OK, maps to Cancel.
                return window.Result == MessageBoxResult.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception)
            {
                MessageBox.Show(message);
                // When the styled window fails, the user sees only an informational box, and the
                // method returns Cancel whichever button closed it.
                return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// The title of the message
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="isRTL"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowWithCancel(string title, string message, bool isRTL = false)
        {
            // Parameter order is title first and message second, the reverse of Show(message,
            // title). This overload also sets the OK button's text to black.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = title,
                    TxtTitle = { Text = title, Foreground = Brushes.White },
                    TxtMessage = { Text = message, Foreground = Brushes.White },
                    MainContentControl = { Background = Brushes.Black },
                    TitleBackgroundPanel = { Background = Brushes.Gray },
                    BtnOk = { Foreground = Brushes.Black },
                    BorderBrush = Brushes.Gray
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();

                // The Result is reduced to OK or Cancel the same way as in the single-message
                // overload.
                return window.Result == MessageBoxResult.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception)
            {
                // The fallback shows the message but not the title.
                MessageBox.Show(message);
                return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// ShowWithCancel(message, isError) Message; TitleBackground: Blue; Border:Blue;
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isError"></param>
        /// <param name="isRTL"></param>
        /// <returns></returns>
        public static MessageBoxResult ShowWithCancel(string message, bool isError, bool isRTL = false)
        {
            // Overload resolution matters here: a call like ShowWithCancel(msg, true) binds to
            // ShowWithCancel(string, bool isRTL), because C# prefers the candidate that needs no
            // default arguments. This overload is therefore reached only with three arguments or a
            // named isError argument. isError picks red for the title strip and border instead of
            // the blue used by Show.
            try
            {
                using MessageBoxWindow window = new()
                {
                    Title = MessageBoxTitle,
                    TxtTitle = { Text = MessageBoxTitle },
                    TxtMessage = { Text = message },
                    TitleBackgroundPanel = { Background = isError ? Brushes.Red : new SolidColorBrush(Color.FromRgb(3, 169, 244)) },
                    BorderBrush = isError ? Brushes.Red : new SolidColorBrush(Color.FromRgb(3, 169, 244))
                };

                if (isRTL) window.FlowDirection = FlowDirection.RightToLeft;
                window.BtnOk.Focus();
                window.ShowDialog();

                return window.Result == MessageBoxResult.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception)
            {
                MessageBox.Show(message);
                // As in the other cancel variants, a failure shows the plain box and then reports
                // Cancel.
                return MessageBoxResult.Cancel;
            }
        }
    }
}
