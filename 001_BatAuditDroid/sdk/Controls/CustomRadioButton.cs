using Xamarin.Forms;

namespace BatAudit.SDK.Controls
{
    /// <summary>
    /// A button drawn by its own renderer, without scroll bars.
    /// </summary>
    public class CustomRadioButton : Button
    {
    }
}
