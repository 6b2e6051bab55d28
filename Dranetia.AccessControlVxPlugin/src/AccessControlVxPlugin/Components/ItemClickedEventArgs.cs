using System;

namespace Dranetia.AccessControlVxPlugin.Components
{
    /// <summary>
    /// The item clicked in a ComboBoxButton and its index.
    /// </summary>
    public class ItemClickedEventArgs : EventArgs
    {
        public ItemClickedEventArgs(object item, int index)
        {
            Item = item;
            Index = index;
        }

        public object Item { get; }
        public int Index { get; }
    }
}
