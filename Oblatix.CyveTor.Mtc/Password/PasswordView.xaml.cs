/*
 * Code-behind for a modal dialog: OK sets DialogResult to true and Cancel sets it to false. In
 * WPF, setting DialogResult closes a window shown with ShowDialog.
 */
using System.Windows;

namespace Oblatix.CyveTor.Mtc.Password
{
    public partial class PasswordView : Window
    {
        public PasswordView()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
