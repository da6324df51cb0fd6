using System.Windows;

namespace SalaahTimes.AppCode
{
    /// <summary>
    /// Interaction logic for MessageBoxCustom.xaml
    /// </summary>
    public partial class MessageBoxCustom : Window
    {
        /// <summary>
        /// Modal dialog used by Common.DisplayModalDialog; the caller sets Title and lblMessage
        /// before showing it.
        /// </summary>
        public MessageBoxCustom()
        {
            InitializeComponent();
        }
    }
}
