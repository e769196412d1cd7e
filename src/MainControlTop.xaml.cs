/*
 * Builds the same screen as MainControl, but creates the tab strip in code rather than filling
 * fixed hosts. On Loaded it puts the header in row 0 of MainGrid and clears whatever sits in row
 * 1. It then builds a Material Design styled TabControl with one tab per panel, plus staff and
 * admin tabs for Admin or Manager roles, and places it in row 1. The panels are wired to each
 * other's events in the same way as in MainControl. The tab control is kept in a static property
 * that GoToPOSRequested handlers and Ctrl+mouse-wheel navigation use to switch tabs, with the
 * wheel wrapping around at both ends.
 */
using MaterialDesignThemes.Wpf;
using RestaurantPOS.Resources;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for MainControlTop.xaml
    /// </summary>
    public partial class MainControlTop : UserControl
    {
        /// <summary>
        /// Main window, passed to the header bar.
        /// </summary>
        MainWindow mw;
        string userRole;
        string userName;
        /// <summary>
        /// Static, so it is shared by every instance: each Loaded run replaces it, and
        /// OnGoToPOSRequested then acts on the most recently built tab control.
        /// </summary>
        public static TabControl mainTabControl { get; set; }
        /// <summary>
        /// Keeps the window, user name and role for UserControl_Loaded; flips flow direction for
        /// right-to-left UI cultures.
        /// </summary>
        public MainControlTop(MainWindow _mw, string userName, string userRole)
        {
            InitializeComponent();
            mw = _mw;
            this.userName = userName;
            this.userRole = userRole;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes MainGrid the displayed content, so the header and tab control added to it
            // below are what the user sees.
            this.Content = MainGrid;
            HeaderBarControl headerBar = new HeaderBarControl(mw, userName);
            Grid.SetRow(headerBar, 0);
            MainGrid.Children.Add(headerBar);

            // Walks backwards because RemoveAt shifts later children down. Going forward with two
            // row-1 children A and B, removing A at index 0 moves B to 0 while i moves on to 1, so
            // B would be skipped. The header survives because it was just set to row 0.
            for (int i = MainGrid.Children.Count - 1; i >= 0; i--)
            {
                var child = MainGrid.Children[i];
                if (Grid.GetRow(child) == 1)
                {
                    MainGrid.Children.RemoveAt(i);
                }
            }



            // A new tab control is built on each Loaded and replaces the one in the static
            // property.
            mainTabControl = new TabControl();
            // Wheel handling is attached only to this tab control, and it gets at least eight tabs
            // below.
            mainTabControl.PreviewMouseWheel += MainTabControl_PreviewMouseWheel;

            // SetResourceReference keeps a dynamic link to the theme resources, so a theme change
            // recolours the tabs without rebuilding them.
            mainTabControl.SetResourceReference(ColorZoneAssist.BackgroundProperty, "MaterialDesignCardBackground");
            mainTabControl.SetResourceReference(ColorZoneAssist.ForegroundProperty, "PrimaryHueMidBrush");

            mainTabControl.SetValue(ColorZoneAssist.ModeProperty, ColorZoneMode.Custom);
            // FindResource throws if no resource with this key can be found up the tree.
            mainTabControl.Style = (Style)FindResource("MaterialDesignTabControlBase");

            // Tab headers come from the localized Strings resources; each panel becomes the
            // Content of its tab.
            TabItem tabItemDashboard = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrDashboard
            };
            Dashboard dash = new Dashboard();
            tabItemDashboard.Content = dash;

            TabItem tabItemPOS = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrPOS
            };
            POSControl pos = new POSControl();
            tabItemPOS.Content = pos;

            TabItem tabPayLater = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrPayLater
            };
            PayLaterControl payLaterControl = new PayLaterControl();
            tabPayLater.Content = payLaterControl;

            TabItem tabTables = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrTablesManagement
            };
            TablesControl tablesControl = new TablesControl();
            tabTables.Content = tablesControl;


            TabItem tabMenu = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrMenuMgt
            };
            MenuManagementControl menu = new MenuManagementControl();
            tabMenu.Content = menu;

            TabItem tabInventory = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrInventory
            };
            InventoryControl inventory = new InventoryControl();
            tabInventory.Content = inventory;

            TabItem tabReports = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrReports
            };
            ReportsControl reports = new ReportsControl();
            tabReports.Content = reports;

            TabItem tabCustomers = new TabItem
            {
                Header = RestaurantPOS.Resources.Strings.StrCustomers
            };
            CustomersControl customers = new CustomersControl();
            tabCustomers.Content = customers;

            // The event wiring from here on matches MainControl, with the same panels and the same
            // handler order per event.
            payLaterControl.DineInChanged += (s, r) =>
            {
                pos.RegenerateItemsList(payLaterControl.dineIn_selectedOrder, payLaterControl.dineInTransferItems);
            };
            payLaterControl.ItemChanged += (s, r) =>
            {
                inventory.UpdateInventoryItems();
            };
            payLaterControl.ItemChanged += (s, r) =>
            {
                menu.UpdateInventoryItems();
            };
            payLaterControl.ItemChanged += (s, r) =>
            {
                tablesControl.RefreshItems();
            };
            payLaterControl.ItemChanged += (s, r) =>
            {
                pos.LoadMenuItems();
            };
            payLaterControl.GoToPOSRequested += OnGoToPOSRequested;
            // Method-group subscription, so the UpdateTablesControl delegate must match the
            // signature of RefreshItems.
            payLaterControl.UpdateTablesControl += tablesControl.RefreshItems;

            pos.ItemChanged += (s, r) =>
            {
                tablesControl.RefreshItems();
            };
            pos.ItemChanged += (s, r) =>
            {
                payLaterControl.RefreshDineInTable();
            };
            pos.ItemChanged += (s, r) =>
            {
                menu.UpdateInventoryItems();
            };

            menu.ItemChanged += (s, r) =>
            {
                pos.LoadMenuItems();
            };
            pos.ItemChanged += (s, r) =>
            {
                inventory.UpdateInventoryItems();
            };

            // Booking a table calls into the POS panel, and a request from the tables panel also
            // switches to the POS tab.
            tablesControl.BookTable += pos.BookTable;
            tablesControl.GoToPOSRequested += OnGoToPOSRequested;
            

            inventory.ItemChanged += (s, r) =>
            {
                menu.UpdateInventoryItems();
            };
            inventory.ItemChanged += (s, r) =>
            {
                pos.LoadMenuItems();
            };

            menu.ItemChanged += (s, r) =>
            {
                inventory.UpdateInventoryItems();
            };

            customers.ItemChanged += (s, r) =>
            {
                pos.AddCustomer();
            };

            customers.GoToPOSRequested += OnGoToPOSRequested;

            reports.ItemChanged += (s, r) =>
            {
                inventory.UpdateInventoryItems();
            };

            reports.ItemChanged += (s, r) =>
            {
                menu.UpdateInventoryItems();
            };
            reports.ItemChanged += (s, r) =>
            {
                pos.LoadMenuItems();
            };

            // The order of adding sets the indices: Dashboard 0, POS 1, Pay Later 2, Tables 3,
            // Menu 4, Inventory 5, Customers 6, Reports 7. Customers comes before Reports even
            // though the panels were created the other way round.
            mainTabControl.Items.Add(tabItemDashboard);
            mainTabControl.Items.Add(tabItemPOS);
            mainTabControl.Items.Add(tabPayLater);
            mainTabControl.Items.Add(tabTables);
            mainTabControl.Items.Add(tabMenu);
            mainTabControl.Items.Add(tabInventory);
            mainTabControl.Items.Add(tabCustomers);
            mainTabControl.Items.Add(tabReports);

            // Accepts both English literals and localized names; == on strings is ordinal and
            // case-sensitive.
            if ((userRole == "Admin" || userRole == "Manager" || userRole == Strings.StrAdmin || userRole == Strings.StrManager))
            {
                TabItem tabStaff = new TabItem
                {
                    Header = RestaurantPOS.Resources.Strings.StrStaffMgt
                };
                StaffManagement staffManagement = new StaffManagement();
                tabStaff.Content = staffManagement;

                TabItem tabAdmin = new TabItem
                {
                    Header = RestaurantPOS.Resources.Strings.StrAdminSettings
                };
                AdminSettings adminsettings = new AdminSettings();
                tabAdmin.Content = adminsettings;

                adminsettings.MenuChanged += (s, r) =>
                {
                    pos.LoadMenuItems();
                };
                adminsettings.MenuChanged += (s, r) =>
                {
                    menu.UpdateInventoryItems();
                };

                adminsettings.MenuChanged += (s, r) =>
                {
                    inventory.UpdateInventoryItems();
                };
                adminsettings.CustomersChanged += (s, r) =>
                {
                    customers.ReLoadCustomers();
                };
                adminsettings.RestaurantNameChanged += (s, r) =>
                {
                    headerBar.UpdateRestaurantName();
                };
                adminsettings.CurrencyChanged += (s, r) =>
                {
                    pos.LoadMenuItems();
                };
                adminsettings.CurrencyChanged += (s, r) =>
                {
                    payLaterControl.ApplyCurrency();
                };
                adminsettings.OrdersChanged += (s, r) =>
                {
                    tablesControl.RefreshItems();
                    payLaterControl.RefreshDineInTable();
                };

                // Appended after the eight shared tabs, so Staff is index 8 and Admin index 9;
                // other roles get no such tabs at all.
                mainTabControl.Items.Add(tabStaff);

                mainTabControl.Items.Add(tabAdmin);

            }

            // Row 1 was cleared above, so only this tab control occupies it.
            Grid.SetRow(mainTabControl, 1);
            MainGrid.Children.Add(mainTabControl);


        }

        /// <summary>
        /// Index 1 is the POS tab by the order in which tabs are added in UserControl_Loaded.
        /// </summary>
        private void OnGoToPOSRequested(object sender, EventArgs e)
        {
            mainTabControl.SelectedIndex = 1;
        }


        //main tab control
        private void MainTabControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl held the event is left untouched, so the wheel scrolls normally.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var tabControl = sender as TabControl;
                if (tabControl == null) return;

                // Count is at least eight here, so the modulo below never divides by zero.
                var itemCount = tabControl.Items.Count;
                var currentIndex = tabControl.SelectedIndex;

                if (e.Delta > 0) // scroll up -> move left
                {
                    // itemCount is added before the modulo because C# % keeps the sign of a
                    // negative operand. With 10 tabs at index 0: (0 - 1 + 10) % 10 = 9, so the
                    // last tab is selected. With nothing selected (-1) the result is 8.
                    currentIndex = (currentIndex - 1 + itemCount) % itemCount;
                }
                else // scroll down -> move right
                {
                    // With 10 tabs at index 9: (9 + 1) % 10 = 0, wrapping to the first tab.
                    currentIndex = (currentIndex + 1) % itemCount;
                }

                tabControl.SelectedIndex = currentIndex;
                // Marking the tunnelling preview event handled also stops the bubbling MouseWheel
                // handlers from running for this wheel turn.
                e.Handled = true; // Prevent default scroll behavior
            }
        }

    }
}
