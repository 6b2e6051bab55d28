/*
 * A filterable drop-down: the user types into SelectTextBox to narrow the items shown in
 * SelectList inside SelectPopup, then commits one to SelectedObject. Key, mouse and focus handlers
 * all lead into OpenPopup, which opens or closes the popup and moves focus. On closing, it either
 * commits the list selection or looks up an item whose name matches the text. The filter text
 * lives in three fields shared by the key handlers, and RefreshFilter re-runs FilterPredicate on
 * the default collection view of ItemsSource. Items are expected to implement ISelectBox;
 * NothingSelectedText is the placeholder for no choice, and HideOnFilterText names an item treated
 * as no selection.
 */
namespace SelectBoxControl
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class SelectBox : UserControl
    {
        /// <summary>
        /// Filter text as of the last key-down. Key-up refreshes the view only when newText differs
        /// from it, so keys that leave newText unchanged cause no refresh.
        /// </summary>
        private string oldFilter = string.Empty;
        /// <summary>
        /// Typed text with any selected tail removed, recomputed on each key-up for ordinary keys.
        /// </summary>
        private string newText = string.Empty;
        /// <summary>
        /// The text FilterPredicate matches against; empty means every item is shown.
        /// </summary>
        private string currentFilter = string.Empty;

        protected System.Windows.Controls.TextBox EditableTextBox
        {
            get
            {
                return this.SelectTextBox as System.Windows.Controls.TextBox;
            }
        }

        #region ItemsSource

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
                    "ItemsSource",
                    typeof(IEnumerable),
                    typeof(SelectBox),
                    new PropertyMetadata(OnItemsSourcePropertyChanged));

        /// <summary>
        /// Moves FilterPredicate from the old collection's default view to the new one.
        /// CollectionViewSource.GetDefaultView returns one shared view per collection, so another
        /// control showing the same collection through its default view is filtered as well.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var selectBox = sender as SelectBox;

            if (selectBox != null)
            {
                // Add our filter code
                if (e.NewValue != null)
                {
                    var view = CollectionViewSource.GetDefaultView(e.NewValue);
                    view.Filter += selectBox.FilterPredicate;
                }

                // Remove our filter code
                if (e.OldValue != null)
                {
                    var view = CollectionViewSource.GetDefaultView(e.OldValue);
                    view.Filter -= selectBox.FilterPredicate;
                }

                selectBox.OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
            }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, when
        /// either implements INotifyCollectionChanged.
        /// </summary>
        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            INotifyCollectionChanged oldValueINotifyCollectionChanged = oldValue as INotifyCollectionChanged;
            if (oldValueINotifyCollectionChanged != null)
            {
                oldValueINotifyCollectionChanged.CollectionChanged -= this.newValueINotifyCollectionChanged_CollectionChanged;
            }
            INotifyCollectionChanged newValueINotifyCollectionChanged = newValue as INotifyCollectionChanged;
            if (newValueINotifyCollectionChanged != null)
            {
                newValueINotifyCollectionChanged.CollectionChanged += this.newValueINotifyCollectionChanged_CollectionChanged;
            }
        }

        void newValueINotifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        #endregion ItemsSource

        #region SelectedObject

        public object SelectedObject
        {
            get
            {
                return this.GetValue(SelectedObjectProperty);
            }

            // The comparison is by reference, so assigning the same instance again raises no
            // SelectionChanged. Bindings and direct SetValue calls bypass this setter, so only
            // assignments through the property raise SelectionChanged.
            set
            {
                if (value != this.GetValue(SelectedObjectProperty))
                {
                    this.SetValue(SelectedObjectProperty, value);
                    this.SetCurrentValue(SelectedObjectProperty, value);
                    RaiseSelectionChanged();
                }
            }
        }

        /// <summary>
        /// The default is a fresh object rather than null, so the first assignment of null still
        /// counts as a change and runs the callback.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(
                    "SelectedObject",
                    typeof(object),
                    typeof(SelectBox),
                    new PropertyMetadata(new object(), OnSelectedObjectPropertyChanged));

        private static void OnSelectedObjectPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var selectBox = sender as SelectBox;

            if (selectBox != null)
            {
                var newValue = e.NewValue as ISelectBox;
                // Only ISelectBox values and null reach the list. Any other value is stored but
                // not shown.
                if (newValue != null || e.NewValue == null)
                {
                    selectBox.OnSelectedObjectChanged(e.OldValue, e.NewValue, e.Property);
                }
            }
        }

        private void OnSelectedObjectChanged(object oldValue, object newValue, DependencyProperty dp)
        {
            // If a filter is active and would hide the new item, the filter is cleared so the list
            // can show and select it. With filter "oo", an item named "Gate 1" clears the filter,
            // while "Door A" keeps it.
            if (!string.IsNullOrEmpty(this.currentFilter))
            {
                var newValueSelectable = newValue as ISelectBox;
                if (newValueSelectable != null && !newValueSelectable.SelectName.ToLower().Contains(this.currentFilter.ToLower()))
                {
                    this.ClearFilter();
                }
            }

            this.SelectList.SelectedItem = newValue;

            // Skip invalid entries
            if (this.SelectList.SelectedItem == null)
            {
                // When the list ends up with no selected item, for example after null, the text
                // box returns to the selected placeholder.
                this.SelectNothingInList();
            }
        }

        #endregion SelectedObject.

        #region NothingSelectedText

        /// <summary>
        /// Placeholder text. SetSelectedItemToMatchTextbox treats text equal to it as no selection,
        /// and FilterPredicate treats it as no filter.
        /// </summary>
        public string NothingSelectedText
        {
            get
            {
                return (string)GetValue(NothingSelectedTextProperty);
            }

            set
            {
                SetValue(NothingSelectedTextProperty, value);
            }
        }

        public static readonly DependencyProperty NothingSelectedTextProperty =
            DependencyProperty.Register(
                    "NothingSelectedText",
                    typeof(string),
                    typeof(SelectBox),
                    null);
        #endregion NothingSelectedText

        #region HideOnFilterText

        /// <summary>
        /// Name of an item that counts as no selection. SetSelectTextBoxText and
        /// SetSelectedObjectToCurrentItem refuse it, and FilterPredicate hides it whenever a filter
        /// is active.
        /// </summary>
        public string HideOnFilterText
        {
            get
            {
                return (string)GetValue(HideOnFilterTextProperty);
            }

            set
            {
                SetValue(HideOnFilterTextProperty, value);
            }
        }

        public static readonly DependencyProperty HideOnFilterTextProperty =
            DependencyProperty.Register(
                    "HideOnFilterText",
                    typeof(string),
                    typeof(SelectBox),
                    null);
        #endregion HideOnFilterText

        #region SelectionChanged

        public event Action<object> SelectionChanged;

        public void RaiseSelectionChanged()
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this.SelectedObject);
            }
        }

        #endregion SelectionChanged

        public SelectBox()
        {
            this.InitializeComponent();
            this.Loaded += this.SelectBoxLoaded;
        }

        /// <summary>
        /// Shows the placeholder selected, then hooks the owning window. Moving or resizing it
        /// closes an open popup and commits the list selection, since a Popup does not follow its
        /// window.
        /// </summary>
        private void SelectBoxLoaded(object sender, RoutedEventArgs e)
        {
            SelectTextBox.Text = NothingSelectedText;
            SelectTextBox.SelectAll();
            var window = Window.GetWindow(SelectTextBox);
            if (window != null)
            {
                window.LocationChanged += (sender2, args) =>
                {
                    if (SelectPopup.IsOpen)
                    {
                        OpenPopup(false, false, false, true);
                    }
                };
                window.SizeChanged += (sender3, e2) =>
                {
                    if (SelectPopup.IsOpen)
                    {
                        OpenPopup(false, false, false, true);
                    }
                };
            }
        }

        /// <summary>
        /// Called on the first click into an unfocused text box: opens the popup without moving
        /// focus or committing anything.
        /// </summary>
        private void SelectTextBoxTextHighlighted()
        {
            this.OpenPopup(true, false, false, false);
        }

        private void SelectTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SelectTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.LostKeyboardFocusClosePopup();
        }

        private void SelectToggleButtonLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.LostKeyboardFocusClosePopup();
        }

        private void SelectListLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.LostKeyboardFocusClosePopup();
        }

        /// <summary>
        /// Closes the popup without committing, matching the text instead, once the focused element
        /// is outside the text box, the toggle button and SelectList. List items whose visual
        /// parents lead to SelectList count as inside.
        /// </summary>
        private void LostKeyboardFocusClosePopup()
        {
            if (Keyboard.FocusedElement != this.SelectList &&
                Keyboard.FocusedElement != this.SelectTextBox &&
                Keyboard.FocusedElement != this.SelectToggleButton)
            {
                var item = Keyboard.FocusedElement as ListBoxItem;
                if (item == null)
                {
                    OpenPopup(false, false, false, false);
                }
                else
                {
                    if (FocusedListBox(item) == null)
                    {
                        OpenPopup(false, false, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the highlighted list item into the text box; a HideOnFilterText item shows the
        /// placeholder instead.
        /// </summary>
        private void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var view = sender as ListBox;
            if (view.SelectedItem != null)
            {
                var itemIsSelectable = view.SelectedItem as ISelectBox;
                if (itemIsSelectable != null)
                {
                    this.SetSelectTextBoxText(itemIsSelectable.SelectName);
                }
                else
                {
                    SelectTextBox.Text = "Error: expecting SelectBase object";
                }
            }
        }

        private void SelectToggleButtonClick(object sender, RoutedEventArgs e)
        {
            this.TogglePopup(true);
        }

        private void SelectTextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.TogglePopup(false);
        }

        /// <summary>
        /// Closing goes through the text-match path. Opening selects all the text; when toList is
        /// true, as for the toggle button, it instead moves focus to the matching or first list
        /// item.
        /// </summary>
        private void TogglePopup(bool toList)
        {
            if (this.SelectPopup.IsOpen)
            {
                this.OpenPopup(false, false, false, false);
            }
            else
            {
                this.OpenPopup(true, true, toList, true);
            }
        }

        private void SelectListPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked item is selected first, since the list would only select it after this.
            var clicked = ItemsControl.ContainerFromElement(SelectList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (clicked != null)
            {
                SelectList.SelectedItem = clicked.Content;
            }
            // The popup is open here, so this closes it and commits the item just selected.
            this.OpenPopup(false, false, false, true);
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Return with the popup open commits the top filtered item. Return when closed, and Up or
        /// Down, open the popup and focus the list. Tab closes and commits if the popup is open.
        /// </summary>
        private void SelectTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.SelectPopup.IsOpen)
                {
                    this.SelectTopItemInFilteredList();
                    this.OpenPopup(false, false, false, true);
                }
                else
                {
                    this.OpenPopup(true, true, true, true);
                }
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                this.OpenPopup(true, true, true, true);
            }
            else if (e.Key == Key.Tab)
            {
                this.OpenPopup(false, false, false, true);
            }

            base.OnPreviewKeyDown(e);
            // Recorded after the key is handled, so that key-up can tell whether the text it
            // computes is new.
            this.oldFilter = this.newText;
        }

        private void SelectTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Navigation keys are handled on key-down and leave newText unchanged, so they trigger
            // no refresh below.
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Return && e.Key != Key.Tab)
            {
                if (e.Key == Key.Escape)
                {
                    this.SelectNothingInList();
                    if (this.SelectPopup.IsOpen)
                    {
                        this.OpenPopup(false, false, false, true);
                    }
                    else
                    {
                        // Escape with the popup already closed also clears the selection.
                        this.SelectedObject = null;
                    }
                }
                else
                {
                    // Typing opens the popup but keeps focus in the text box.
                    this.OpenPopup(true, false, false, true);
                    this.newText = string.Empty;
                    var textBox = e.OriginalSource as TextBox;
                    if (textBox != null)
                    {
                        this.newText = textBox.Text;
                        string selected = textBox.SelectedText;
                        // Drops a selected tail so that only the text before it filters. For text
                        // "Door A" with "r A" selected, newText is "Doo"; a fully selected text is
                        // kept whole.
                        if (this.newText.Length > selected.Length &&
                            selected.Length > 0 &&
                            this.newText.EndsWith(selected))
                        {
                            this.newText = this.newText.Remove(this.newText.Length - selected.Length);
                        }
                    }
                }
            }

            // Escape has already reset all three fields through ClearFilter, so it arrives here
            // with equal values and causes no further refresh.
            if (this.newText != this.oldFilter)
            {
                this.currentFilter = this.newText;
                this.RefreshFilter();
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// Return in the list commits the highlighted item, closes the popup and returns focus to
        /// the text box.
        /// </summary>
        private void SelectListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.SelectCurrentItem();
                this.OpenPopup(false, true, false, true);
            }

            base.OnPreviewKeyDown(e);
        }

        private void SelectListPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Return)
            {
                if (e.Key == Key.Escape)
                {
                    // Closes without committing the highlighted item, so the box is reset.
                    this.SelectNothingInList();
                    // Since the text now equals the placeholder, the close path sets
                    // SelectedObject to null; focus then returns to the text box.
                    this.OpenPopup(false, true, false, false);
                }
                else if (e.Key == Key.Tab)
                {
                    // Tab commits like Return, but on key-up.
                    this.SelectCurrentItem();
                    this.OpenPopup(false, true, false, true);
                }
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// open opens a closed popup. With setFocus as well, toList focuses a list item, and
        /// otherwise all the text is selected. Closing an open popup commits the list item when
        /// selectOnClose is true and otherwise matches the text. Closing a popup that is already
        /// closed commits nothing. When closing, focus goes to the text box if setFocus is true and
        /// toList is false, even if the popup was already closed.
        /// </summary>
        private void OpenPopup(bool open, bool setFocus, bool toList, bool selectOnClose)
        {
           if (!SelectPopup.IsOpen & open == true)
            {
                SelectPopup.IsOpen = open;
            }
            if (open == true & setFocus == true & toList == true)
            {
                this.SetListToMatchText();
            }
            if (open == true & setFocus == true && toList == false)
            {
                this.SelectTextBox.SelectAll();
            }
            if (SelectPopup.IsOpen && !open)
            {
                if (selectOnClose)
                {
                    this.SetSelectedObjectToCurrentItem();
                }
                else
                {
                    this.SetSelectedItemToMatchTextbox(true);
                }

                SelectPopup.IsOpen = open;
            }
            if (open == false & setFocus == true && toList == false)
            {
                this.SelectTextBox.Focus();
            }
        }

        /// <summary>
        /// Looks in ItemsSource, not the filtered view, for an item whose SelectName equals the
        /// text exactly, case included, and selects it in the list. Placeholder text clears
        /// SelectedObject and returns false, even when setSelectedObject is false.
        /// </summary>
        private bool SetSelectedItemToMatchTextbox(bool setSelectedObject)
        {
            bool found = false;
            string outputString = this.SelectTextBox.Text;
            if (string.Compare(outputString, NothingSelectedText) == 0)
            {
                this.SelectTextBox.SelectAll();
                this.SelectedObject = null;
                return false;
            }

            if (!string.IsNullOrWhiteSpace(outputString))
            {
                ISelectBox match = null;
                // The search stops at the first item that is not an ISelectBox, so later items are
                // never compared.
                foreach (var item in this.ItemsSource)
                {
                    match = item as ISelectBox;
                    if (match == null)
                    {
                        break;
                    }

                    if (string.Compare(outputString, match.SelectName) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    this.SelectList.SelectedItem = match;
                }

                // When no match was found, this first copies the list's current selection; the
                // block below then sets SelectedObject to null.
                if (setSelectedObject)
                {
                    this.SelectedObject = this.SelectList.SelectedItem;
                }
            }

            // Whitespace-only or unmatched text resets the box to the placeholder when committing.
            // For text "Door A" and items "Door A" and "Door B", the first item is selected and
            // committed.
            if (!found && setSelectedObject)
            {
                this.SelectTextBox.Text = NothingSelectedText;
                this.SelectTextBox.SelectAll();
                this.ClearFilter();
                this.SelectedObject = null;
            }

            return found;
        }

        /// <summary>
        /// Moves keyboard focus into the list: to the item matching the text, else to the first
        /// shown item, else to the list itself. UpdateLayout runs first so the item containers
        /// exist before ContainerFromItem looks them up.
        /// </summary>
        private void SetListToMatchText()
        {
            if (SetSelectedItemToMatchTextbox(false))
            {
                SelectList.UpdateLayout();
                (SelectList.ItemContainerGenerator.ContainerFromItem(SelectList.SelectedItem) as ListBoxItem).Focus();
            }
            else if (SelectList.Items.Count > 0)
            {
                SelectList.UpdateLayout();
                (SelectList.ItemContainerGenerator.ContainerFromItem(SelectList.Items[0]) as ListBoxItem).Focus();
            }
            else
            {
                SelectList.Focus();
            }
        }

        /// <summary>
        /// Commits the list's selection. No selection, a non-ISelectBox item or the
        /// HideOnFilterText item all commit null. The text box then shows the committed name or the
        /// placeholder, and is written only when that differs from its current text.
        /// </summary>
        private void SetSelectedObjectToCurrentItem()
        {
            string outputString = NothingSelectedText;
            if (SelectList.SelectedIndex == -1)
            {
                this.SelectedObject = null;
            }
            else
            {
                var selectedItem = SelectList.SelectedItem as ISelectBox;
                if (selectedItem == null)
                {
                    this.SelectedObject = null;
                }
                else
                {
                    bool goodItem = true;
                    if (HideOnFilterText != null &&
                        string.Compare(selectedItem.SelectName, HideOnFilterText) == 0)
                    {
                        this.SelectedObject = null;
                        goodItem = false;
                    }
                    if (goodItem)
                    {
                        this.SelectedObject = SelectList.SelectedItem;
                        if (selectedItem != null)
                        {
                            outputString = (SelectList.SelectedItem as ISelectBox).SelectName;
                        }
                    }
                }
            }

            if (string.Compare(outputString, SelectTextBox.Text) != 0)
            {
                this.SelectTextBox.Text = outputString;
            }
        }

        private void SelectTopItemInFilteredList()
        {
            // Index 0 is the first item that passed the filter, since the list shows the filtered
            // view.
            SelectList.SelectedIndex = 0;
            var selectedItem = SelectList.SelectedItem as ISelectBox;
            if (selectedItem == null)
            {
                this.SelectNothingInList();
                return;
            }

            this.SetSelectTextBoxText(selectedItem.SelectName);
        }

        /// <summary>
        /// Shows the selected placeholder and removes the filter; SelectedObject and the list
        /// selection are left as they are.
        /// </summary>
        private void SelectNothingInList()
        {
            this.SelectTextBox.Text = NothingSelectedText;
            this.SelectTextBox.SelectAll();
            this.ClearFilter();
        }

        private void SelectCurrentItem()
        {
            var selectedItem = SelectList.SelectedItem as ISelectBox;
            if (selectedItem == null)
            {
                this.SelectNothingInList();
                return;
            }

            this.SetSelectTextBoxText(selectedItem.SelectName);
        }

        private void SetSelectTextBoxText(string text)
        {
            bool drawText = true;
            if (HideOnFilterText != null &&
                string.Compare(text, HideOnFilterText) == 0)
            {
                this.SelectNothingInList();
                drawText = false;
            }
            if (drawText)
            {
                this.SelectTextBox.Text = text;
                this.SelectTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Re-runs FilterPredicate over every item of the default view of ItemsSource.
        /// </summary>
        private void RefreshFilter()
        {
            if (this.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(this.ItemsSource).Refresh();
            }
        }

        private void ResetFilterText()
        {
            this.currentFilter = string.Empty;
            this.newText = string.Empty;
            this.oldFilter = string.Empty;
        }

        private void ClearFilter()
        {
            this.ResetFilterText();
            this.RefreshFilter();
        }

        /// <summary>
        /// Null items are always hidden. An empty filter, or one equal to the placeholder, shows
        /// every item. Otherwise an ISelectBox item is shown when its name contains the filter,
        /// ignoring case, and the HideOnFilterText item is hidden. Filter "oo" keeps "Door A" and
        /// hides "Gate 1"; items of other types are always shown.
        /// </summary>
        private bool FilterPredicate(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (this.currentFilter.Length == 0)
            {
                return true;
            }
            if (string.Compare(this.currentFilter, NothingSelectedText) == 0)
            {
                return true;
            }
            var valueSelectBox = value as ISelectBox;
            if (valueSelectBox != null)
            {
                if (string.Compare(valueSelectBox.SelectName, HideOnFilterText) == 0)
                {
                    return false;
                }
                return valueSelectBox.SelectName.ToLower().Contains(this.currentFilter.ToLower());
            }
            return true;
        }

        /// <summary>
        /// Returns SelectList when it is among the visual ancestors of item, else null. The walk
        /// stops at a missing parent or at the application's main window.
        /// </summary>
        public ListBox FocusedListBox(ListBoxItem item)
        {
            DependencyObject p = item;
            do
            {
                if (p == this.SelectList)
                {
                    return p as ListBox;
                }

                if (p == null)
                {
                    break;
                }

                p = VisualTreeHelper.GetParent(p);
            }
            while (p != Application.Current.MainWindow);

            return null;
        }
    }
}
