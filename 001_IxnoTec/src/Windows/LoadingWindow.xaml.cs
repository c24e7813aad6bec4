/*
 * Owned popup that shows a title, a description and a file-based animation, fading in when loaded.
 * A positive duration starts a one-shot DispatcherTimer that fades the window out and closes it.
 * Zero or less leaves closing to the caller through CloseAsync or ForceClose. The shadowed Show
 * and ShowDialog record modality, so closing sets DialogResult only for dialogs. The system menu
 * style bit is removed when the native window is created, which hides the close button.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Runtime.Versioning;
using System.IO;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        private readonly string _title;
        private readonly string _description;
        private readonly int _durationSeconds;
        private DispatcherTimer? _timer;
        private bool _isModal;
        /// <summary>
        /// True when durationSeconds is 0 or negative. For example, 0 means no timer, while 5
        /// closes the window after five seconds.
        /// </summary>
        private readonly bool _manualCloseMode;

        // Function to remove close button
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Used with GetWindowLong in OnSourceInitialized to read the style bits and write them
        /// back with one bit cleared.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// GWL_STYLE selects the window style value, and WS_SYSMENU is the Win32 style bit for the
        /// system menu and its caption buttons.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        public LoadingWindow(string title, string description, int durationSeconds)
        {
            InitializeComponent();

            _title = title;
            _description = description;
            _durationSeconds = durationSeconds;
            _manualCloseMode = durationSeconds <= 0;

            // Set the content
            TitleText.Text = _title;
            DescriptionText.Text = _description;

            // Set as popup window (owner)
            Owner = Application.Current.MainWindow;

            // Start animation when loaded
            Loaded += LoadingWindow_Loaded;
        }

        /// <summary>
        /// These methods hide rather than override the base ones. A call made through a plain
        /// Window reference reaches the base method and leaves _isModal false.
        /// </summary>
        public new bool? ShowDialog()
        {
            _isModal = true;
            return base.ShowDialog();
        }

        public new void Show()
        {
            _isModal = false;
            base.Show();
        }

        private void LoadingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Load the Lottie animation file manually using a runtime-safe path
            try
            {
                // Resolved against the application base directory. Any exception is swallowed,
                // leaving the animation unset.
                var animationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "LoadingAnimation.json");
                ScanningAnimation.FileName = animationPath;
            }
            catch (Exception)
            {
                // If load fails, leave animation empty rather than crashing.
            }

            // Start fade in animation
            Opacity = 0;
            var fadeInStoryboard = (Storyboard)Resources["FadeInStoryboard"];
            fadeInStoryboard.Begin(this);

            // Start auto-close timer
            if (!_manualCloseMode)
            {
                StartAutoCloseTimer();
            }
        }

        /// <summary>
        /// The interval equals the duration, so the first Tick arrives after that many seconds;
        /// Timer_Tick stops the timer, making it fire once.
        /// </summary>
        private void StartAutoCloseTimer()
        {
            // Create timer
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(_durationSeconds)
            };
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private async void Timer_Tick(object? sender, EventArgs e)
        {
            // Stop timer
            _timer?.Stop();

            // Close window with animation
            await CloseWindow();
        }

        public async Task CloseAsync()
        {
            await CloseWindow();
        }

        /// <summary>
        /// A TaskCompletionSource turns the storyboard's Completed event into an awaitable task,
        /// and the handler runs its work through the Dispatcher.
        /// </summary>
        private async Task CloseWindow()
        {
            try
            {
                // Start fade out animation
                var fadeOutStoryboard = (Storyboard)Resources["FadeOutStoryboard"];
                var tcs = new TaskCompletionSource<bool>();

                fadeOutStoryboard.Completed += (s, e) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Only call DialogResult for modal windows
                            if (_isModal)
                            {
                                try
                                {
                                    // On a modal window, setting DialogResult closes it; the
                                    // InvalidOperationException branch covers a window not shown
                                    // as a dialog.
                                    DialogResult = true;
                                }
                                catch (InvalidOperationException)
                                {
                                    // If DialogResult is not accessible, just close normally
                                    Close();
                                    tcs.SetResult(true);
                                    return;
                                }
                            }
                            Close();
                            tcs.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            // An exception stored here is rethrown by the await below and caught
                            // by the outer catch, which closes the window without animation.
                            tcs.SetException(ex);
                        }
                    });
                };

                fadeOutStoryboard.Begin(this);
                await tcs.Task;
            }
            catch (Exception)
            {
                // Fallback - just close the window without animation
                Close();
            }
        }

        /// <summary>
        /// Closes at once with no fade. The timer is stopped and cleared, and a modal window
        /// reports DialogResult false.
        /// </summary>
        public void ForceClose()
        {
            _timer?.Stop();
            _timer = null;

            // Only call DialogResult for modal windows
            if (_isModal)
            {
                try
                {
                    DialogResult = false;
                }
                catch (InvalidOperationException)
                {
                    // If DialogResult is not accessible, just close normally
                }
            }
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer here keeps a pending Tick from running CloseWindow on an already
            // closed window.
            _timer?.Stop();
            _timer = null;
            base.OnClosed(e);
        }

        // Remove close button from window
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle exists only from this point, which is why the style edit happens
            // here and not in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;
            var value = GetWindowLong(hwnd, GWL_STYLE);
            // Clears only the WS_SYSMENU bit and keeps every other style bit, e.g. value &
            // ~0x00080000.
            SetWindowLong(hwnd, GWL_STYLE, value & ~WS_SYSMENU);
        }
    }
}
