/*
 * Code-behind that only loads the XAML of this user control.
 */
using System.Windows.Controls;

namespace ObtaTro.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
