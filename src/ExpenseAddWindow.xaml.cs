/*
 * Modal dialog that records one expense for a given date and admin. The constructor lists active
 * expense templates behind an extra "other" entry with Id 0, and Save_Click checks the amount and
 * writes one row through DatabaseService.AddExpense. Id 0 is how the code tells a free-form
 * expense from a template-based one.
 */
using RestaurantPOS.Models;
using RestaurantPOS.Services;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RestaurantPOS
{
    public partial class ExpenseAddWindow : Window
    {
        private readonly string _adminId;
        private readonly System.Collections.Generic.List<ExpenseTemplate> _templates;

        public ExpenseAddWindow(DateTime date, string adminId)
        {
            InitializeComponent();
            Loaded += (_, _) => RestaurantPOS.Services.LocalizationService.ApplyAdmin(this);
            ResponsiveWindowHelper.Apply(this, 580, 500);
            _adminId = adminId;
            ExpenseDatePicker.SelectedDate = date;
            _templates = DatabaseService.LoadExpenseTemplates(activeOnly: true);
            // Id 0 marks this placeholder. Save_Click turns it into a null template id and
            // category OTHER, so it is not tied to any stored template.
            _templates.Insert(0, new ExpenseTemplate { Id = 0, Name = "기타 지출", Category = "OTHER", Frequency = "OTHER", DefaultAmount = 0 });
            TemplateCombo.ItemsSource = _templates;
            TemplateCombo.SelectedIndex = 0;
        }

        private void TemplateCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TemplateCombo.SelectedItem is not ExpenseTemplate template) return;
            if (template.Id == 0)
            {
                DescriptionBox.Text = string.Empty;
            }
            else if (string.IsNullOrWhiteSpace(DescriptionBox.Text))
            {
                DescriptionBox.Text = string.Empty;
            }
            // Every selection change clears the amount. The template's DefaultAmount is not copied
            // into the form.
            AmountBox.Text = string.Empty;
            DescriptionBox.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (TemplateCombo.SelectedItem is not ExpenseTemplate template) return;
            // Zero and negative amounts are rejected, as is text that does not parse under
            // invariant culture.
            if (!decimal.TryParse(AmountBox.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            {
                MessageBox.Show("지출 금액을 입력하세요.", "지출 추가"); return;
            }

            // An empty description falls back to the template name, e.g. the placeholder's own
            // label.
            var description = string.IsNullOrWhiteSpace(DescriptionBox.Text)
                ? template.Name
                : DescriptionBox.Text.Trim();
            DatabaseService.AddExpense(ExpenseDatePicker.SelectedDate ?? DateTime.Today,
                template.Id > 0 ? template.Id : null, description,
                template.Id > 0 ? template.Category : "OTHER", amount, _adminId);
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
