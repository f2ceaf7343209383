/*
 * Filters keystrokes in the registration form's text box so that only input starting with a digit,
 * optionally after a plus sign, is accepted.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.Telemetry;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObreFen.WPF;

/// <summary>
/// Interaction logic for RegisterControl.xaml
/// </summary>
public partial class RegisterControl : UserControl
{
    private static readonly Regex _regex = new Regex("^(\\+$|\\+?[0-9])");

    private static bool IsTextAllowed(string text)
    {
        return _regex.IsMatch(text);
    }

    public RegisterControl()
    {
        InitializeComponent();
    }

    private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Marking the event handled cancels the input; text such as "12ab" passes, since only its
        // start is matched.
        e.Handled = !IsTextAllowed(e.Text);
    }
}
