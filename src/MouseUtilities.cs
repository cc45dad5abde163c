/*
 * Reads the cursor's screen position through the Win32 GetCursorPos call and converts it into
 * coordinates relative to a given WPF visual.
 */
using System.Runtime.InteropServices;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace AGATHA_AnalysisSetup
{
    public class MouseUtilities
    {
        #region Private

        /// <summary>
        /// Two sequential ints, the layout GetCursorPos fills with the screen X and Y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        #endregion

        /// <summary>
        /// Mouse position relative to the Visual parameter.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            var mouse = new Win32Point();
            GetCursorPos(ref mouse);
            // PointFromScreen needs relativeTo to be attached to a presentation source; WPF throws
            // InvalidOperationException otherwise.
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
    }
}
