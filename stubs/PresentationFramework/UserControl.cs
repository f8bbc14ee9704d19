// Stand-in for WPF's System.Windows.Controls.UserControl: WPF does not run here, so it is an empty class.
namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}
