/*
 * A ListView that wraps each item in an EventListViewItem container.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.AccessControlVxPlugin.Model
{
	class EventListView : ListView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new EventListViewItem();
		}
	}
}
