/*
 * Code-behind for a WPF user control; its constructor only loads the paired XAML, with no further
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for ClientInfoControl.xaml
    /// </summary>

    public partial class ClientInfoControl : UserControl
    {
        public ClientInfoControl()
        {
            // Creates the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
