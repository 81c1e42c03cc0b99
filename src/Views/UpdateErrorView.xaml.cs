/*
 * Code-behind for the error view. Clicking a wired-up TextBox selects all of its text.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObtaTro.Views;

public partial class UpdateErrorView : UserControl
{
    public UpdateErrorView()
    {
        InitializeComponent();
    }

    private void TextBox_Click(object sender, RoutedEventArgs e)
    {
        if(sender is TextBox tb)
        {
            tb.SelectAll();
        }
    }
}
