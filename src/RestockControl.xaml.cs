/*
 * A drop-down multi-select control: each OrderItem in ItemsSource is wrapped in a CheckBoxItem
 * shown in a popup, and a select-all box tracks whether all, none or some items are checked. Any
 * change to an item's IsChecked recomputes the select-all state and the summary DisplayText. Each
 * summary update then raises SelectionChanged with the currently checked OrderItems. Opening the
 * popup clears every selection first. DisplayText and CheckBoxItem notify bindings through
 * INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RestaurantPOS
{
    public partial class RestockControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Assigning a different list triggers OnItemsSourceChanged and rebuilds Items; adding to
        /// the same List instance does not, because the property value does not change.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(List<OrderItem>), typeof(RestockControl),
                new PropertyMetadata(null, OnItemsSourceChanged));

        private string _displayText;

        public RestockControl()
        {
            InitializeComponent();
            // Switches to right-to-left only for RTL UI cultures; otherwise the inherited
            // direction is kept.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
            Items = new ObservableCollection<CheckBoxItem>();
            DisplayText = RestaurantPOS.Resources.Strings.MsgSelectItems;
        }

        public string DisplayText
        {
            get => _displayText;
            set
            {
                _displayText = value;
                OnPropertyChanged();
            }
        }

        public List<OrderItem> ItemsSource
        {
            get => (List<OrderItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Items has no change notification of its own, so PopulateItems clears and refills this
        /// one instance instead of replacing it, and anything bound to it sees the change.
        /// </summary>
        public ObservableCollection<CheckBoxItem> Items { get; private set; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (RestockControl)d;
            control.PopulateItems();
        }

        private void PopulateItems()
        {
            if (Items == null)
            {
                Items = new ObservableCollection<CheckBoxItem>();
            }
            else
            {
                // Old wrappers are dropped here; their subscriptions stay on those objects and no
                // longer affect the summary, since only Items is read.
                Items.Clear();
            }

            if (ItemsSource != null)
            {
                foreach (var orderItem in ItemsSource)
                {
                    var checkBoxItem = new CheckBoxItem
                    {
                        Description = orderItem.Name,
                        OriginalItem = orderItem,
                        MenuItemId = orderItem.MenuItemId
                    };
                    // Subscribing to each wrapper means IsChecked set from code (select-all,
                    // clearing) runs the same updates as a click; in the select-all loops this
                    // happens once per item, raising SelectionChanged each time.
                    checkBoxItem.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(CheckBoxItem.IsChecked))
                        {
                            UpdateSelectAllState();
                            UpdateDisplayText();
                        }
                    };
                    Items.Add(checkBoxItem);
                }
            }

            // Runs even when ItemsSource is null, resetting the summary to the prompt and raising
            // SelectionChanged with an empty list.
            UpdateDisplayText();
        }

        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var item in Items)
            {
                item.IsChecked = true;
            }
        }

        private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var item in Items)
            {
                item.IsChecked = false;
            }
        }

        private void ItemCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The same updates also run through the wrapper's PropertyChanged subscription.
            UpdateSelectAllState();
            UpdateDisplayText();
        }

        private void ItemCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateSelectAllState();
            UpdateDisplayText();
        }

        private void UpdateSelectAllState()
        {
            // A null IsChecked counts as not checked here and as not unchecked on the next line,
            // so any null item forces the indeterminate state; with an empty Items both All calls
            // return true and the box shows checked.
            bool allChecked = Items.All(i => i.IsChecked ?? false);
            bool allUnchecked = Items.All(i => i.IsChecked == false);

            if (allChecked)
            {
                selectAllCheckBox.IsChecked = true;
            }
            else if (allUnchecked)
            {
                selectAllCheckBox.IsChecked = false;
            }
            else
            {
                // For example, 3 items with 2 checked gives neither all checked nor all unchecked.
                selectAllCheckBox.IsChecked = null; // Indeterminate state
            }
        }

        public event EventHandler<List<OrderItem>> SelectionChanged;

        protected virtual void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, GetSelectedOrderItems());
        }

        private void UpdateDisplayText()
        {
            // Only items whose IsChecked is exactly true count. With 4 items: 0 checked shows the
            // prompt, 1 shows its description, 4 shows the all-selected text, and 2 shows "2 "
            // followed by StrItemsSelected. With a single item checked, the count == 1 branch wins
            // over the all-selected one.
            var selectedItems = Items.Where(i => i.IsChecked == true).ToList();
            if (selectedItems.Count == 0)
            {
                DisplayText = RestaurantPOS.Resources.Strings.MsgSelectItems;
            }
            else if (selectedItems.Count == 1)
            {
                DisplayText = selectedItems[0].Description;
            }
            else if (selectedItems.Count == Items.Count)
            {
                DisplayText = RestaurantPOS.Resources.Strings.StrAllItemsSelected;
            }
            else
            {
                DisplayText = $"{selectedItems.Count} {RestaurantPOS.Resources.Strings.StrItemsSelected}";
            }

            // Raised on every summary refresh, even when the selection did not change.
            OnSelectionChanged();
        }

        public List<OrderItem> GetSelectedOrderItems()
        {
            // The as cast and null filter drop any wrapper whose OriginalItem is not an OrderItem.
            return Items.Where(i => i.IsChecked == true)
                       .Select(i => i.OriginalItem as OrderItem)
                       .Where(item => item != null)
                       .ToList();
        }

        public List<int> GetSelectedOrderItemIds()
        {
            // MenuItemId was copied when the wrapper was built, so it reflects the OrderItem at
            // that time.
            return Items.Where(i => i.IsChecked == true)
                       .Select(i => i.MenuItemId)
                       .ToList();
        }

        public List<string> GetSelectedNames()
        {
            return Items.Where(i => i.IsChecked == true)
                       .Select(i => i.Description)
                       .ToList();
        }

        private void CheckBoxItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CheckBoxItem.IsChecked))
            {
                UpdateSelectAllState();
                UpdateDisplayText();
            }
        }

        private void DropdownButton_Click(object sender, RoutedEventArgs e)
        {
            // Every opening starts from an empty selection, so earlier choices are not carried
            // into the popup.
            ClearAllSelections();
            itemsPopup.IsOpen = true;
            itemsPopup.VerticalOffset = 5;
        }

        private void ClearAllSelections()
        {
            foreach (var item in Items)
            {
                item.IsChecked = false;
            }

            // Set explicitly because with an empty Items the loop raises no item change to update
            // it.
            selectAllCheckBox.IsChecked = false;
            // Called directly so DisplayText and SelectionChanged refresh even when no item
            // changed.
            UpdateDisplayText();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            itemsPopup.IsOpen = false;
        }

        private void ItemsPopup_Closed(object sender, EventArgs e)
        {
            // Recomputes the select-all box from the items once the popup closes.
            UpdateSelectAllState();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Bindable wrapper for one row of the popup. Every setter raises PropertyChanged without
    /// comparing to the old value, so assigning the same IsChecked again still triggers the
    /// control's updates.
    /// </summary>
    public class CheckBoxItem : System.ComponentModel.INotifyPropertyChanged
    {
        private string _description;
        /// <summary>
        /// Nullable so a bound three-state check box can store an indeterminate value; the
        /// selected-item queries exclude null.
        /// </summary>
        private bool? _isChecked;
        private object _originalItem;
        private int _menuItemId;
        private int _quantity;
        private decimal _unitPrice;

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public object OriginalItem
        {
            get => _originalItem;
            set
            {
                _originalItem = value;
                OnPropertyChanged();
            }
        }

        public int MenuItemId
        {
            get => _menuItemId;
            set
            {
                _menuItemId = value;
                OnPropertyChanged();
            }
        }

        public int Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                OnPropertyChanged();
            }
        }

        public decimal UnitPrice
        {
            get => _unitPrice;
            set
            {
                _unitPrice = value;
                OnPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
