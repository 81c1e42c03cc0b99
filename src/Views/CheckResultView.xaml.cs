/*
 * Code-behind with no logic beyond loading this control's XAML.
 */
using System.Windows.Controls;

namespace ObtaTro.Views;

public partial class CheckResultView : UserControl
{
    public CheckResultView()
    {
        InitializeComponent();
    }
}
