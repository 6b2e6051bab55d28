/*
 * Swallows mouse input on one element. After Setup, every mouse-down and mouse-up is marked
 * handled, and so is every mouse move while the left button is held. Handlers later in the event
 * route then skip these events unless they were registered for handled events. Cleanup detaches
 * the same handlers. A second Setup attaches them twice.
 */
using System.Windows;
using System.Windows.Input;

namespace Dranetia.AccessControlVxPlugin.Components
{
	public class ViewOverCellHelper
	{
		private UIElement _sourceView;

		public ViewOverCellHelper(UIElement sourceView)
		{
			_sourceView = sourceView;
		}

		internal void Setup()
		{
			_sourceView.MouseDown += IgnoreMouseButtonEvent;
			_sourceView.MouseUp += IgnoreMouseButtonEvent;
			_sourceView.MouseMove += sourceViewMouseMove;
		}

		internal void Cleanup()
		{
			_sourceView.MouseDown -= IgnoreMouseButtonEvent;
			_sourceView.MouseUp -= IgnoreMouseButtonEvent;
			_sourceView.MouseMove -= sourceViewMouseMove;
		}

		private void IgnoreMouseButtonEvent(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		private void sourceViewMouseMove(object sender, MouseEventArgs e)
		{
			if(Mouse.LeftButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
			}
		}
	}
}
