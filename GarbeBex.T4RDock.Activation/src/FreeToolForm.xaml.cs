using System.Windows;
using System.Windows.Controls;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for FreeToolForm.xaml
    /// </summary>

    public partial class FreeToolForm : UserControl
    {
        /// <summary>
        /// Loads FreeToolForm.xaml; fields named in the markup are unset before this call.
        /// </summary>
        public FreeToolForm()
        {
            InitializeComponent();
        }
    }
}
