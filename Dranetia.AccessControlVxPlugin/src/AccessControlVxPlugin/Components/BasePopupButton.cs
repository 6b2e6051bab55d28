using System.Windows.Controls.Primitives;

namespace Dranetia.AccessControlVxPlugin.Components
{
	/// <summary>
	/// Base of the popup buttons: a toggle button whose checked state opens the popup in its template.
	/// </summary>
	public class BasePopupButton : ToggleButton
	{
	}
}
