/*
 * Modal dialog whose OK and Cancel handlers set DialogResult, which closes a window opened with
 * ShowDialog and returns true or false to the caller.
 */
using log4net;
using PokerShowdown_BusinessLogic;
using System.Windows;
using System.Windows.Controls;

namespace PokerShowdown
{
    public partial class OptionsControl : Window

    {
        public OptionsControl()
        {
            InitializeComponent();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
