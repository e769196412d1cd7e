/*
 * Editor for the whole list of expense templates, inactive ones included, bound to Templates
 * through DataContext. Added or edited rows live only in memory until Save_Click passes the entire
 * collection to DatabaseService.SaveExpenseTemplates. Close saves nothing.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System.Collections.ObjectModel;
using System.Windows;

namespace RestaurantPOS
{
    public partial class ExpenseTemplateWindow : Window
    {
        public ObservableCollection<ExpenseTemplate> Templates { get; } = new();

        public ExpenseTemplateWindow()
        {
            InitializeComponent();
            Loaded += (_, _) => RestaurantPOS.Services.LocalizationService.ApplyAdmin(this);
            ResponsiveWindowHelper.Apply(this, 760, 600);
            DataContext = this;
            foreach (var item in DatabaseService.LoadExpenseTemplates(activeOnly: false))
                Templates.Add(item);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // No Id is set, so new rows keep the model's default Id.
            Templates.Add(new ExpenseTemplate { Name = string.Empty, Category = "GENERAL", Frequency = "MONTHLY", DefaultAmount = 0, IsActive = true });
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DatabaseService.SaveExpenseTemplates(Templates);
            MessageBox.Show("지출 항목을 저장했습니다.", "지출 항목");
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
