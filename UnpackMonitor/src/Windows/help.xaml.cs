/*
 * Help window that lists topic titles from the Topics dictionary and shows a topic's text when its
 * title is selected. Topics must be set before collectTopics is called.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UnpackMonitor.Windows
{
    /// <summary>
    /// Interaction logic for help.xaml
    /// </summary>
    public partial class help : Window
    {
        public help()
        {
            InitializeComponent();
            topicsList.SelectionChanged += topicsList_SelectionChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public Dictionary<string, string> Topics { get; set; }
        

        /// <summary>
        /// Shows the chosen topic's text, then clears the selection so the same title can be picked
        /// again. Clearing the selection raises this event again with -1, which the guard ignores.
        /// </summary>
        void topicsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (topicsList.SelectedIndex > -1)
            {
                string value = "";
                if (Topics.TryGetValue((string)topicsList.SelectedValue, out value))
                {
                    topicText.Text = value;
                }
                topicsList.SelectedIndex = -1;
            }
        }
        
        /// <summary>
        /// Throws if Topics is still null. Selecting index 0 raises SelectionChanged, which was
        /// hooked in the constructor, so the first topic's text appears straight away.
        /// </summary>
        public void collectTopics()
        {
            foreach (KeyValuePair<string, string> topic in Topics)
            {
                topicsList.Items.Add(topic.Key);
            }
            topicsList.SelectedIndex = 0;
        }
    }
}
