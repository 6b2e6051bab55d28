/*
 * A toggle button that drives a context menu placed below itself. IsChecked and the menu's IsOpen
 * are bound in both directions, so checking the button opens the menu and closing the menu
 * unchecks the button. While the menu is open the button is not hit-test visible. After the menu
 * closes, a one-shot 100 ms timer restores hit testing, so clicks on the button in that interval
 * do not reach it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace Dranetia.AccessControlVxPlugin.Components
{
    public class DropDownButton : ToggleButton
    {
        #region Fields
        public static readonly DependencyProperty DropDownContextMenuProperty = DependencyProperty.Register(
            "DropDownContextMenu", typeof (ContextMenu), typeof (DropDownButton),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Input priority lets the tick run ahead of lower-priority dispatcher work once the 100 ms
        /// have passed.
        /// </summary>
        private DispatcherTimer _isHitTestVisibleDelayTimer = new DispatcherTimer(DispatcherPriority.Input);
        #endregion

        #region Properties
        public ContextMenu DropDownContextMenu
        {
            get => GetValue(DropDownContextMenuProperty) as ContextMenu;
            set => SetValue(DropDownContextMenuProperty, value);
        }
        #endregion

        #region Constructor and Overridden
        public DropDownButton()
        {
            _isHitTestVisibleDelayTimer.Interval = TimeSpan.FromMilliseconds(100);
            _isHitTestVisibleDelayTimer.IsEnabled = false;
            // The tick stops the timer before restoring hit testing, so each close produces
            // exactly one restore.
            _isHitTestVisibleDelayTimer.Tick += (s, e) =>
            {
                _isHitTestVisibleDelayTimer.Stop();
                IsHitTestVisible = true;
            };
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DropDownContextMenuProperty)
            {
                // If there was an old context menu, clean it up:
                var oldContextMenu = e.OldValue as ContextMenu;
                if (oldContextMenu != null)
                {
                    // Unhook event handlers and shut it off.
                    oldContextMenu.Opened -= DropDownContextMenuContextMenuOpening;
                    oldContextMenu.Closed -= DropDownContextMenuContextMenuClosing;
                    oldContextMenu.IsOpen = false;
                }

                // Set up the context menu that's going in:
                var contextMenu = e.NewValue as ContextMenu;
                // Replacing the menu unhooks the old one's handlers and closes it before the new
                // one is wired up.
                if (contextMenu != null)
                {
                    contextMenu.IsEnabled = true;
                    contextMenu.PlacementTarget = this;
                    contextMenu.Placement = PlacementMode.Bottom;

                    // Event Handlers:
                    contextMenu.Opened += DropDownContextMenuContextMenuOpening;
                    contextMenu.Closed += DropDownContextMenuContextMenuClosing;

                    // Bindings:
                    // ContextMenu listens to DropDownButton
                    Binding contextMenuOpenBinding = new Binding {Source = this, Path = new PropertyPath(IsCheckedProperty), Mode = BindingMode.TwoWay};
                    // TwoWay lets the button's IsChecked open and close the menu, and writes the
                    // menu's own IsOpen changes back to IsChecked.
                    contextMenu.SetBinding(ContextMenu.IsOpenProperty, contextMenuOpenBinding);
                    // DropDownButton listens to ContextMenu
                    Binding toggleButtonIsCheckedBinding = new Binding {Source = contextMenu, Path = new PropertyPath(ContextMenu.IsOpenProperty), Mode = BindingMode.OneWay};
                    // Replaces any earlier binding on IsChecked, so the button follows only the
                    // current menu.
                    SetBinding(IsCheckedProperty, toggleButtonIsCheckedBinding);
                }
            }
        }

/// <summary>
/// Stopping the timer cancels a restore still pending from a close less than 100 ms earlier, so hit
/// testing stays off while the menu is open again.
/// </summary>
private void DropDownContextMenuContextMenuOpening(object sender, RoutedEventArgs e)
        {
            // Stop the timer, and don't allow hit test visibility while the drop down is open
            _isHitTestVisibleDelayTimer.Stop();
            IsHitTestVisible = false;
        }

        private void DropDownContextMenuContextMenuClosing(object sender, RoutedEventArgs e)
        {
            // Start the timer upon closing
            _isHitTestVisibleDelayTimer.Start();
        }
        #endregion
    }
}
