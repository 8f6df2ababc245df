/*
 * Code-behind for a WPF user control; its constructor only loads the paired XAML and adds no other
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using GarbeBex.MsiAppInstaller;
using GarbeBex.T4RDock.Models;
using System.Security;
using System.Net.Http;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for ActivationField.xaml
    /// </summary>
    public partial class ActivationField : UserControl
    {
        public ActivationField()
        {
            // Builds the visual tree from the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
