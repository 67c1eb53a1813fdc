/*
 * Code-behind for a WPF user control that only loads its XAML; the base is fully qualified since
 * System.Windows.Forms also defines UserControl.
 */
using log4net;
using PokerShowdown_BusinessLogic;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace PokerShowdown
{
    public partial class FiltersAndOptionsControl : System.Windows.Controls.UserControl
    {
        public FiltersAndOptionsControl()
        {
            InitializeComponent();
        }

    }
}
