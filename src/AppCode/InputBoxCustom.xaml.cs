/*
 * Shows a modal input dialog whose value is stored in the saved TimeTableDirectory application
 * setting, so every assignment is written to settings and saved at once. The window binds to
 * itself through DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace SalaahTimes.AppCode
{
    /// <summary>
    /// Interaction logic for InputBoxCustom.xaml
    /// </summary>
    public partial class InputBoxCustom : Window
    {
        public string InputLabel { get; set; }
        public string InputValue {
            get
            {
                return Properties.Settings.Default.TimeTableDirectory;
            }
            set
            {
                Properties.Settings.Default.TimeTableDirectory = value;
                Properties.Settings.Default.Save();
            }
        }
        public InputBoxCustom(string inputLabel, string inputValue)
        {
            InitializeComponent();
            DataContext = this;
            InputLabel = inputLabel;
            // Assigning here saves the passed value to settings when the dialog is built, before
            // the user has typed anything.
            InputValue = inputValue;
        }
    }
}
