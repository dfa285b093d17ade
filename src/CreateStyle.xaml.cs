using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WpfHairStudio
{
    /// <summary>
    /// Interaction logic for CreateStyle.xaml: makes or edits a hair style, whose areas are
    /// finalised from the views' context menus, and saves it.
    /// </summary>
    public partial class CreateStyle : UserControl
    {
        /// <summary>
        /// The folder of the style being made.
        /// </summary>
        public static string rootFolder;

        /// <summary>
        /// The style being made, one StyleHair per view in HairAreaManager.ImagesName order.
        /// </summary>
        public static StyleHair[] currentStyle;

        public CreateStyle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the named style: an existing one is edited, a new one starts from the area
        /// outlines. A style folder gets a logo from the Top view when it has none.
        /// </summary>
        private void btCreate_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim();
            if (name == "")
            {
                MessageBox.Show("Please enter a style name or choose one from the list.");
                return;
            }
            rootFolder = HairAreaManager.AreaData + "\\AreaData\\HairStyles\\" + name;
            Directory.CreateDirectory(rootFolder);

            int index = HairAreaManager.styleNames == null ? -1 : HairAreaManager.styleNames.IndexOf(name);
            if (index != -1)
                currentStyle = HairAreaManager.HairStylesProfile[index];
            else
            {
                currentStyle = new StyleHair[HairAreaManager.ImagesName.Length];
                for (int i = 0; i < currentStyle.Length; i++)
                    currentStyle[i] = new StyleHair(name, i);
            }

            if (!File.Exists(rootFolder + "\\Logo.png"))
                HairTransplantMainControl.SaveControlAsPng(HairTransplantMainControl.Current.Top.cbSimulate, rootFolder + "\\Logo.png");
            MessageBox.Show("Style " + name + " is ready at " + rootFolder + ". Finalise its areas from the views, then save it.");
        }

        /// <summary>
        /// Writes each view of the style to CompleteStyle.&lt;view&gt; in its folder.
        /// </summary>
        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            if (currentStyle == null)
            {
                MessageBox.Show("Please create or choose a style first.");
                return;
            }
            for (int i = 0; i < currentStyle.Length; i++)
                currentStyle[i].SaveCompleteToBinaryFormat(rootFolder + "\\CompleteStyle." + HairAreaManager.ImagesName[i]);
        }
    }
}
