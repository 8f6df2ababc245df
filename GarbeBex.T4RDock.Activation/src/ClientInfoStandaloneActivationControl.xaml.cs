/*
 * Code-behind for a WPF user control whose constructor only loads the paired XAML and adds nothing
 * else.
 */
using System.Windows.Controls;
using System.Windows;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for ClientInfoStandaloneActivationControl.xaml
    /// </summary>

    public partial class ClientInfoStandaloneActivationControl : UserControl
    {
        public ClientInfoStandaloneActivationControl()
        {
            // Creates the elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
