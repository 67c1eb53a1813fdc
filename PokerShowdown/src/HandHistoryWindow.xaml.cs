using System.Windows;

namespace PokerShowdown
{
    /// <summary>
    /// Interaction logic for HandHistoryWindow.xaml
    /// </summary>
    public partial class HandHistoryWindow
    {
        /// <summary>
        /// Only loads the XAML layout, a single text box.
        /// </summary>
        public HandHistoryWindow()
        {
            InitializeComponent();
        }
    }
}
