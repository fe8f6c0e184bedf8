/*
 * Code-behind for the license window. Any close not begun by the view model is cancelled and sent
 * through MainViewModel.Exit, which raises its exit signal instead.
 */
using System.Windows.Controls;
using System.Windows;
using EvmeFen.License.UI.ViewModel;
using System.ComponentModel;


namespace EvmeFen.License.UI
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        public Main()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            MainViewModel viewModel = (MainViewModel)this.DataContext;

            // ExpectedExit is set by the view model before it signals an exit. A close begun any
            // other way arrives here with it still false.
            if (!viewModel.ExpectedExit)
            {
                e.Cancel = true;
                viewModel.Exit(null);
            }
        }

    }
}
