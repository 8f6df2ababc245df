/*
 * Loads the trial request form and opens absolute hyperlink targets through a new process,
 * ignoring any launch failure.
 */
using System;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;

namespace GarbeBex.T4RDock.Activation
{
    /// <summary>
    /// Interaction logic for TrialRequestFormControl.xaml
    /// </summary>

    public partial class TrialRequestFormControl : UserControl
    {

        public TrialRequestFormControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Relative URIs are skipped, so Handled stays false.
                if (e.Uri.IsAbsoluteUri)
                {
                    ProcessStartInfo info = new ProcessStartInfo(e.Uri.AbsoluteUri);
                    Process.Start(info);
                    // Marks the event handled so WPF does not navigate as well.
                    e.Handled = true;
                }
            }
            catch
            {
                
            }
        }
    }
}
