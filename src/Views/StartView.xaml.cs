/*
 * Code-behind whose sole work is loading this control's XAML markup.
 */
using System.Windows.Controls;

namespace ObtaTro.Views;

public partial class StartView : UserControl
{
    public StartView()
    {
        InitializeComponent();
    }
}
