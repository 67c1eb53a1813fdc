/*
 * Shows the window, then runs its view model's update on a background thread.
 */
using System.Runtime.Remoting.Contexts;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PokerShowdownUpdater
{
    public partial class UpdaterWindow : Window
    {
        public UpdaterWindow()
        {
            InitializeComponent();
            _vm = DataContext as ViewModel;
            
            // The update sleeps and blocks on a task, so it runs off the UI thread.
            Task.Run(() =>
            {
                _vm.PerformUpdate();
            });
        }
        
        private ViewModel _vm { get; set; }
    }
}
