using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// A see-through window that follows the mouse during a drag and previews the dragged element.
    /// </summary>
    public class DragDropWindow : Window
    {
        public DragDropWindow(FrameworkElement source, double width, double height)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            IsHitTestVisible = false;
            ShowActivated = false;
            Width = width;
            Height = height;
            Opacity = 0.3;
            Content = new Border
            {
                BorderBrush = Brushes.White,
                BorderThickness = new Thickness(2),
                Background = source != null ? new VisualBrush(source) { Stretch = Stretch.Uniform } : null
            };
        }

        /// <summary>
        /// Moves the window to the mouse, which WPF does not report while a drag runs.
        /// </summary>
        public void UpdateWindowLocation()
        {
            System.Drawing.Point mouse = System.Windows.Forms.Control.MousePosition;
            Left = mouse.X;
            Top = mouse.Y;
        }
    }
}
