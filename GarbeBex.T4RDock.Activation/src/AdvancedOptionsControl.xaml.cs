/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsControl.xaml
    /// </summary>

    public partial class AdvancedOptionsControl : UserControl
    {
        public AdvancedOptionsControl()
        {
            // Creates the elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
