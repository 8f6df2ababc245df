/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for AvailableCheckoutsControl.xaml
    /// </summary>

    public partial class AvailableCheckoutsView : UserControl
    {
        public AvailableCheckoutsView()
        {
            // Creates the elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
