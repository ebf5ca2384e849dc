using System.Windows;
using pelnovel.Extensions;

namespace pelnovel
{
    /// <summary>
    /// Shows the given Tekla help topic when F1 is pressed in the window.
    /// </summary>
    public class UIHelp
    {
        public UIHelp(UIElement window, string helpTopic)
        {
            window.AddTeklaHelp(helpTopic);
        }
    }
}
