/*
 * Shows sales totals and a sales chart from the Orders table, counting only rows with IsCounted =
 * 1. OverView fills the amounts and order counts for today, the last seven days and this month.
 * DailyChart, WeeklyChart and MonthlyChart each refill the shared Labels and Values lists and hand
 * them to UpdateChart, which rebuilds the series and resets DataContext so the chart bindings pick
 * up the new data. The period combo box chooses which chart query runs, and ResizeChart sizes the
 * chart from its grid whenever the layout changes. Each query opens its own SQLite connection and
 * shows any exception in a message box rather than letting it escape.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RestaurantPOS;

/// <summary>
/// Interaction logic for Dashboard.xaml
/// </summary>
public partial class Dashboard : UserControl
{
    public SeriesCollection SeriesCollection { get; set; }
    public Func<double, string> YFormatter { get; set; }
    /// <summary>
    /// Reused by every chart method: cleared before each query, then passed to UpdateChart, which
    /// assigns this same list back to Labels.
    /// </summary>
    public List<string> Labels { get; set; } = new List<string>();
    public List<double> Values { get; set; } = new List<double>();
    public Dashboard()
    {
        InitializeComponent();

        if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) this.FlowDirection = FlowDirection.RightToLeft;
    }
    /// <summary>
    /// Runs at Loaded so ResizeChart sees real heights; the daily chart is shown first.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        OverView();
        DailyChart();
        ResizeChart();
    }
    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        ResizeChart();
    }

    public void UpdateChart(List<double> values, List<string> labels)
    {
        // Empties the previous collection before a new one replaces it.
        if (SeriesCollection != null) SeriesCollection.Clear();
        // Create ChartValues<double>
        SeriesCollection = new SeriesCollection
        {
            new LineSeries
            {
                Title = "Sales",
                Values = new ChartValues<double>(values)
            }
        };

        Labels = labels;

        // Axis values are shown with two decimals and group separators in the current culture,
        // e.g. 1234.5 becomes "1,234.50" under en-US.
        YFormatter = value => value.ToString("N2");
        // Refresh DataContext
        this.DataContext = null;
        // SeriesCollection, Labels and YFormatter are replaced rather than changed in place, so
        // DataContext is cleared and set again to make every binding read them anew.
        this.DataContext = this;
    }

    private void OverView()
    {
        try
        {
            string sqlite_db_path = MainWindow.DatabaseFile;
            using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // TOTAL returns 0.0 rather than NULL when no row matches, so Convert.ToDecimal
                // below always gets a number; each COUNT counts only matching rows because the
                // CASE without ELSE yields NULL, which COUNT skips. The seven-day window starts
                // six days back, so on the tenth of a month it starts on the fourth, seven days
                // including today.
                command.CommandText = @"SELECT
                        TOTAL(CASE WHEN date(CreatedAt) = date('now', 'localtime') THEN NetValue ELSE 0 END) AS TotalNet_Today,
                        COUNT(CASE WHEN date(CreatedAt) = date('now', 'localtime') THEN 1 END) AS TotalOrders_Today,

                        TOTAL(CASE WHEN date(CreatedAt) >= date('now', 'localtime', '-6 days') THEN NetValue ELSE 0 END) AS TotalNet_Last7Days,
                        COUNT(CASE WHEN date(CreatedAt) >= date('now', 'localtime', '-6 days') THEN 1 END) AS TotalOrders_Last7Days,

                        TOTAL(CASE WHEN strftime('%Y-%m', CreatedAt) = strftime('%Y-%m', 'now', 'localtime') THEN NetValue ELSE 0 END) AS TotalNet_ThisMonth,
                        COUNT(CASE WHEN strftime('%Y-%m', CreatedAt) = strftime('%Y-%m', 'now', 'localtime') THEN 1 END) AS TotalOrders_ThisMonth
                        FROM Orders WHERE IsCounted = 1;";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Amounts are prefixed with MainWindow.currency and shown with two
                        // decimals; order counts are shown as returned.
                        txtTodayAmount.Text = string.Format("{0} {1:N2}", MainWindow.currency, Convert.ToDecimal(reader["TotalNet_Today"]));
                        txtTodayOrders.Text = string.Format("{0}", reader["TotalOrders_Today"]);
                        txtThisWeek.Text = string.Format("{0} {1:N2}", MainWindow.currency, Convert.ToDecimal(reader["TotalNet_Last7Days"]));
                        txtThisWeekOrders.Text = string.Format("{0}", reader["TotalOrders_Last7Days"]);
                        txtThisMonth.Text = string.Format("{0} {1:N2}", MainWindow.currency, Convert.ToDecimal(reader["TotalNet_ThisMonth"]));
                        txtThisMonthOrders.Text = string.Format("{0}", reader["TotalOrders_ThisMonth"]);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            POSMessageBoxOK.Show(ex.Message);
        }
    }

    private void DailyChart()
    {
        try
        {
            Labels.Clear();
            Values.Clear();
            string sqlite_db_path = MainWindow.DatabaseFile;
            using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // SUM per day yields rows only for days with counted orders, so days without sales
                // are missing from the chart rather than plotted as zero; at most seven points,
                // oldest first, labelled with the date text.
                command.CommandText = @"SELECT 
                        date(CreatedAt) AS Day,
                        SUM(NetValue) AS TotalNet
                        FROM Orders
                        WHERE date(CreatedAt) >= date('now', 'localtime', '-6 days')
                        AND date(CreatedAt) <= date('now', 'localtime')
                        AND IsCounted = 1
                        GROUP BY date(CreatedAt)
                        ORDER BY date(CreatedAt);";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Labels.Add(reader["Day"].ToString());
                        Values.Add(Convert.ToDouble(reader["TotalNet"]));
                    }
                }
            }
            UpdateChart(Values, Labels);
        }
        catch (Exception ex)
        {
            POSMessageBoxOK.Show(ex.Message);
        }
    }
    private void WeeklyChart()
    {
        try
        {
            Labels.Clear();
            Values.Clear();
            string sqlite_db_path = MainWindow.DatabaseFile;
            using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // %W numbers weeks 00 to 53 with Monday as the first day; 48 days back plus today
                // is 49 days, which can touch eight Monday-based weeks with the first and last
                // partial. Grouping and ordering by year keeps equal week numbers from different
                // years apart and in order, though labels show only the week.
                command.CommandText = @"SELECT
                        strftime('%Y', CreatedAt) AS Year,
                        strftime('%W', CreatedAt) AS WeekNumber,
                        SUM(NetValue) AS TotalNet
                        FROM Orders
                        WHERE date(CreatedAt) >= date('now', 'localtime', '-48 days')
                        AND IsCounted = 1
                        GROUP BY Year, WeekNumber
                        ORDER BY Year, WeekNumber;";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Labels.Add($"Week {reader["WeekNumber"]}");
                        Values.Add(Convert.ToDouble(reader["TotalNet"]));
                    }
                }
            }
            UpdateChart(Values, Labels);
        }
        catch (Exception ex)
        {
            POSMessageBoxOK.Show(ex.Message);
        }
    }
    private void MonthlyChart()
    {
        try
        {
            Labels.Clear();
            Values.Clear();
            string sqlite_db_path = MainWindow.DatabaseFile;
            using (var connection = new SQLiteConnection("Data Source=" + sqlite_db_path + ";Version=3;"))
            {
                connection.Open();

                SQLiteCommand command = connection.CreateCommand();
                // Start of month minus six months is the first day of the month six months ago, so
                // up to seven months including the current one, labelled as year-month text.
                command.CommandText = @"SELECT
                        strftime('%Y-%m', CreatedAt) AS Month,
                        SUM(NetValue) AS TotalNet
                        FROM Orders
                        WHERE date(CreatedAt) >= date('now', 'localtime', 'start of month', '-6 months')
                        AND IsCounted = 1
                        GROUP BY Month
                        ORDER BY Month;";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Labels.Add(reader["Month"].ToString());
                        Values.Add(Convert.ToDouble(reader["TotalNet"]));
                    }
                }
            }
            UpdateChart(Values, Labels);
        }
        catch (Exception ex)
        {
            POSMessageBoxOK.Show(ex.Message);
        }
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            // With SeriesCollection null, UpdateChart skips clearing and builds a fresh
            // collection.
            SeriesCollection = null;
            // Index 0 shows daily totals, 1 weekly, and any other index, including -1 for no
            // selection, monthly.
            if (comboBox.SelectedIndex == 0) DailyChart();
            else if (comboBox.SelectedIndex == 1) WeeklyChart();
            else MonthlyChart();
        }
    }
    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        // Refreshes only the summary figures; the chart keeps its data until the period selection
        // changes.
        OverView();
    }
    private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
    {
        // Resizes continuously while the splitter is dragged, and once more when the drag ends.
        ResizeChart();
    }

    private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        ResizeChart();
    }
    private void ResizeChart()
    {
        try
        {
            double availableHeight = ChartGrid.ActualHeight;
            // Height is the grid height less the combo box height less 140, e.g. 600 and 40 give
            // 420. A negative result, as before layout when ActualHeight is 0, makes the Height
            // setter throw ArgumentException, and the empty catch leaves the chart at its previous
            // height.
            CrtChart.Height = availableHeight - cmbPeriod.ActualHeight - 140;
        }
        catch (Exception)
        {
        }

    }
}
