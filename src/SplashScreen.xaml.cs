/*
 * Splash window driven from any thread. Each method runs its change through the window's
 * Dispatcher.Invoke, so callers block until the UI thread has applied it. The status box is
 * cleared in batches, and the progress bar either takes a value directly or steps forward for
 * large values. CloseScreen hides rather than closes, so ShowScreen can bring the same window
 * back.
 */
using System;
using System.Windows;

namespace WpfHairStudio
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Counts status lines since the last clear.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Next position for the stepped progress mode.
        /// </summary>
        double steppedValue = 0;
        public SplashScreen()
        {
            InitializeComponent();
        }
        public void setStatus(String status)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The post-increment clears the box on the seventh call, when count reaches 6. The
                // new status is still appended after the clear, so the message is never lost.
                if(count++ >5)
                {
                    count = 0;
                    this.tbStatus.Text="";
                }
                this.tbStatus.Text += status + "\n";
            }));
        }
        public void makeProgressBarIndeterminate(bool v)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.progressBar.IsIndeterminate = v;
            }));
        }
        public void setProgressBar(double value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.progressBar.IsIndeterminate = false;
                // Values below 1 are shown as given and restart the stepping from 0.
                if(value<1)
                {
                    this.progressBar.Value = value;
                    steppedValue = 0;
                }
                else
                {
                    // Any value of 1 or more only advances the bar by 2: it shows 0, 2, …, 100,
                    // then steppedValue becomes 102 and wraps to 0.
                    this.progressBar.Value = steppedValue;
                    steppedValue += 2;
                    if (steppedValue > 100) steppedValue = 0;
                }
            }));
        }

        public void ShowScreen(bool isTopMost=true)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Topmost = isTopMost;
                this.Show();
            }));
        }

        public void CloseScreen() 
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Topmost = false;
                this.Hide();
            }));
        }
    }
}
