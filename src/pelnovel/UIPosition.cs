using System.Collections.Generic;
using System.Windows;

namespace pelnovel
{
    /// <summary>
    /// Keeps the window's position: a window of the same kind opens where the last one was closed.
    /// </summary>
    public class UIPosition
    {
        private static readonly Dictionary<string, Point> Positions = new Dictionary<string, Point>();

        public UIPosition(Window window)
        {
            string key = window.GetType().FullName;
            if (Positions.TryGetValue(key, out Point position))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = position.X;
                window.Top = position.Y;
            }
            window.Closing += (s, e) => Positions[key] = new Point(window.Left, window.Top);
        }
    }
}
