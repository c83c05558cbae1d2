/*
 * Code-behind for the confirmation page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Uninstall.Pages
{
    public partial class UninstallConfirmationPage : UserControl
    {
        public UninstallConfirmationPage()
        {
            InitializeComponent();
        }
    }
}
