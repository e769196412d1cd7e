using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class POSControl : UserControl
    {
        public static bool isDineInOrderActive;
        public static int dineIn_OrderNo;
        public static int invoiceId;
        public static int OrderNo;
        public static string InvoiceNo = "0";
        public static string CustomerDetails = "";
        public static string PaymentMethod = "";
        public static string PaymentMethod_En = "";
        public static bool PrintInv;
        public static bool bookTable;

        public event EventHandler ItemChanged;

        public POSControl()
        {
            InitializeComponent();
        }

        public void LoadMenuItems()
        {
        }

        public void AddCustomer()
        {
        }

        public void BookTable(object sender, IdEventArgs e)
        {
        }

        public void RegenerateItemsList(List<PayLaterOrders> selectedOrder, List<OrderItem> items)
        {
        }
    }
}
