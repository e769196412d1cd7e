/*
 * Prints a WPF Grid straight to a named queue without showing the print dialog, or to the default
 * printer when the name is null or empty. Any failure, an unknown printer name included, is shown
 * in an OK message box instead of being thrown.
 */
using System;
using System.Printing;
using System.Windows.Controls;
namespace RestaurantPOS
{
  internal  class PrinterHelper
    {

        public static void PrintGridDirectly(Grid grid, string printerName)
        {
            try
            {
 

    
                System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
                using PrintServer printServer = new PrintServer();
                using PrintQueue printQueue = string.IsNullOrEmpty(printerName) ? null : new PrintQueue(printServer, printerName);
                if (!string.IsNullOrEmpty(printerName))
                {
                    printDialog.PrintQueue = printQueue; 

                }

                // Lay the Grid out first: it may never have been shown
                grid.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                // Arranging at DesiredSize puts the grid at 0,0 with the natural size Measure
                // found.
                grid.Arrange(new System.Windows.Rect(grid.DesiredSize));
                grid.UpdateLayout();

                // Print the Grid
                printDialog.PrintVisual(grid, "Invoice");
            }
            catch (Exception ex)
            {
               RestaurantPOS.POSMessageBoxOK.Show($"Printer '{printerName}' not found.\n{ex.Message}");
            }
        }



    }
}
