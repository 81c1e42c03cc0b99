/*
 * Code-behind that does nothing except load this control's XAML.
 */
using System.Windows.Controls;

namespace ObtaTro.Views;

public partial class UpdateSuccessView : UserControl
{
    public UpdateSuccessView()
    {
        InitializeComponent();
    }
}
