/*
 * Code-behind for a WPF user control whose constructor only loads the paired XAML and adds no
 * other behavior.
 */
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using GarbeBex.T4RDock.Models;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for ManualActivationControl.xaml
    /// </summary>

    public partial class ManualActivationControl : UserControl
    {
        public ManualActivationControl()
        {
            // Creates the elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
