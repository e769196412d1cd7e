/*
 * Order-entry control that, once loaded, applies the user localization and then sets fixed button
 * and label texts chosen by the user language.
 */
using System.Windows;
using System.Windows.Controls;
using RestaurantPOS.ViewModels;

namespace RestaurantPOS.Views;

public partial class OrderEntryView : UserControl
{
    public OrderEntryView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            RestaurantPOS.Services.LocalizationService.ApplyUser(this);
            // This runs after ApplyUser, so these texts are the ones left on the listed elements.
            ApplyOrderLanguage();
        };
    }

    private void ApplyOrderLanguage()
    {
        // Only the exact value KO selects the Korean texts, and every other value gets the second
        // set.
        bool ko = RestaurantPOS.Services.LocalizationService.UserLanguage == "KO";
        BackTablesButton.Content = ko ? "← 테이블" : "← MESAS";
        DiscountButton.Content = ko ? "할인" : "DESCUENTO";
        // The newline splits the button label across two lines.
        PrintOrderButton.Content = ko ? "주문서\n인쇄" : "IMPRIMIR\nPEDIDO";
        ApplyCommentButton.Content = ko ? "적용" : "APLICAR";
        DeleteClientButton.Content = ko ? "🗑  고객 삭제" : "🗑  ELIMINAR CLIENTE";
        CancelAllButton.Content = ko ? "✖  전체 취소" : "✖  CANCELAR TODO";
        OrderButton.Content = ko ? "🖨 주문" : "🖨 ORDENAR";
        PayButton.Content = ko ? "▣ 결제" : "▣ PAGAR";
        MenuTitleText.Text = ko ? "메뉴" : "MENÚ";
        CommentTitleText.Text = ko ? "💬 메모" : "💬 COMMENTO";
        CurrentTotalLabelText.Text = ko ? "현재 합계" : "TOTAL ACTUAL";
        TableTotalLabelText.Text = ko ? "테이블 합계" : "TOTAL MESA";
    }
}
