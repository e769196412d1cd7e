/*
 * Builds the main screen for a signed-in user when the control loads. It puts a header bar in row
 * 0 of MainGrid and creates one instance of each feature panel, each placed in its own stack host.
 * It then subscribes panels to each other's events, so that a change raised by one panel calls
 * reload methods on the others. Requests to go to POS select index 1 of NavRail. Staff and admin
 * panels are built and wired only for an Admin or Manager role; for any other role their tabs are
 * collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Main window, passed on to the header bar when it is built in UserControl_Loaded.
        /// </summary>
        MainWindow mw;
        string userRole;
        string userName;
        /// <summary>
        /// Stores the window, user name and role for UserControl_Loaded, which reads them to build
        /// the header and to choose which tabs to show.
        /// </summary>
        public MainControl(MainWindow _mw, string userName, string userRole)
        {
            InitializeComponent();
            mw = _mw;
            this.userName = userName;
            this.userRole = userRole;
            // Mirrors the whole layout for right-to-left UI cultures.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                this.FlowDirection = FlowDirection.RightToLeft;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HeaderBarControl headerBar = new HeaderBarControl(mw, userName);
            Grid.SetRow(headerBar, 0);
            MainGrid.Children.Add(headerBar);

            

            // Each panel is a local variable that the event lambdas below capture, so every
            // handler acts on the instance that is placed in the visual tree here.
            Dashboard dash = new Dashboard();
            StackDashBoard.Children.Add(dash);
            POSControl pos = new POSControl();
            StackPOS.Children.Add(pos);


            PayLaterControl payLaterControl = new PayLaterControl();
            payLaterControl.GoToPOSRequested += OnGoToPOSRequested;

            

            TablesControl tablesControl = new TablesControl();
            tablesControl.GoToPOSRequested += OnGoToPOSRequested;
            // Subscribed as a method group, so the UpdateTablesControl delegate type must match
            // the signature of RefreshItems.
            payLaterControl.UpdateTablesControl += tablesControl.RefreshItems;
            StackPayLater.Children.Add(payLaterControl);
            StackTables.Children.Add(tablesControl);

            MenuManagementControl menu = new MenuManagementControl();
            StackMenu.Children.Add(menu);
            InventoryControl inventory = new InventoryControl();
            StackInventory.Children.Add(inventory);
            
            ReportsControl reports = new ReportsControl();
            StackReport.Children.Add(reports);

            CustomersControl customers = new CustomersControl();
            customers.GoToPOSRequested += OnGoToPOSRequested;
            StackCustomers.Children.Add(customers);

            // The lambda reads dineIn_selectedOrder and dineInTransferItems when the event fires,
            // not when it is subscribed, so POS gets the pay-later panel's current values.
            payLaterControl.DineInChanged += (s, r) =>
            {
                pos.RegenerateItemsList(payLaterControl.dineIn_selectedOrder, payLaterControl.dineInTransferItems);
            };
            // A multicast event calls its handlers in the order they were added: inventory, menu,
            // tables, then POS.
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

            // POS changes reach tables, pay-later and menu here, and inventory through the handler
            // added a few lines below.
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

            // Table booking calls straight into the POS panel's BookTable.
            tablesControl.BookTable += pos.BookTable;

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

            


            // Both the literal English names and the localized resource strings are accepted, so a
            // role stored in either form passes. String == is an ordinal, case-sensitive
            // comparison, so "admin" does not pass.
            if ((userRole == "Admin" || userRole == "Manager" || userRole == RestaurantPOS.Resources.Strings.StrAdmin || userRole == RestaurantPOS.Resources.Strings.StrManager))
            {
                // These panels exist only in this branch, so their events are wired only for
                // privileged roles.
                StaffManagement staffManagement = new StaffManagement();
                AdminSettings adminsettings = new AdminSettings();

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
                // Refreshes the tables before the dine-in table of the pay-later panel.
                adminsettings.OrdersChanged += (s, r) =>
                {
                    tablesControl.RefreshItems();
                    payLaterControl.RefreshDineInTable();
                };

                


                

                StackStaff.Children.Add(staffManagement);

                StackAdmin.Children.Add(adminsettings);

            }
            else
            {
                // For other roles StackStaff and StackAdmin stay empty and their tabs are hidden.
                TabStaff.Visibility = Visibility.Collapsed;
                TabAdmin.Visibility = Visibility.Collapsed;
            }

 
        }

        /// <summary>
        /// Selects index 1 of NavRail, which depends on the item order set in the markup.
        /// </summary>
        private void OnGoToPOSRequested(object sender, EventArgs e)
        {
            NavRail.SelectedIndex = 1;
        }
    }
}
