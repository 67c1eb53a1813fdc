/*
 * A window whose code-behind only loads its XAML; its text-changed handler takes no action.
 */
using PokerShowdown_BusinessLogic;
using System.Windows;
using System.Windows.Controls;

namespace PokerShowdown
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
