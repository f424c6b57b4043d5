/*
 * Code-behind for the About window: it builds the controls declared in XAML and opens a fixed web
 * address when the link element is clicked.
 */
using System.Windows;
using System.Windows.Input;

namespace About {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        public About()
        {
            InitializeComponent();
        }

        private void GoToWebPage_clicked(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.maker-site.example");
        }
    }
}
