/*
 * Code-behind for the BorrowedLicenseList user control, whose constructor only loads its paired
 * XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for CurrentCheckoutControl.xaml
    /// </summary>

    public partial class BorrowedLicenseList : UserControl
    {
        public BorrowedLicenseList()
        {
            // Creates the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
