// The control that HomeBase shows to buy a Generic Services app.
namespace HBAttachServices
{
    /// <summary>
    /// Adds nothing to UserControl; GetBuyUserControl returns a new one per call.
    /// </summary>
    public class ServiceUserControl : System.Windows.Controls.UserControl
    {
    }
}
