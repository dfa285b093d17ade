using System.Windows;

namespace WpfHairStudio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The licence schemes: the serial-key request attaches one fingerprint for each.
        /// </summary>
        public static string[] Schemes = new string[] { "Trial", "Monthly", "Yearly", "Full" };

        private bool initialised = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the hair styles once the window is shown, since the views must have a size first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (initialised) return;
            initialised = true;
            mainControl.hairManagerInitialise();
        }

        private void requestKey_Click(object sender, RoutedEventArgs e)
        {
            License license = new License();
            license.Owner = this;
            license.ShowDialog();
        }
    }
}
