using System.Windows.Controls;

namespace Dranetia.AccessControlVxPlugin.Model
{
	/// <summary>
	/// The row container of EventListView, so the events view can tell its rows apart when dragging.
	/// </summary>
	public class EventListViewItem : ListViewItem
	{
	}
}
