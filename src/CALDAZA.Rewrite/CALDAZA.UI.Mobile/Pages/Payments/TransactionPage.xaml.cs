/*
 * Shows a Xamarin.Forms page bound to a transaction view model and builds, in code, a list cell
 * that lays out one transaction's statement date, scheduled date, payment method, amount, status
 * and a right arrow. The supplied view model is both the page's binding context and the target of
 * a call to UpdateLastSelected whenever the page disappears. CreateTransactionCell resolves each
 * named style through FindStyle, which looks in page resources before application resources, and
 * binds each label to properties of whatever item becomes the cell's binding context.
 */
using Xamarin.Forms;
using CALDAZA.UI.Mobile.ViewModels.Payments;

namespace CALDAZA.UI.Mobile.Pages.Payments
{
  public partial class TransactionPage : ContentPage
  {

    /// <summary>
    /// Kept alongside BindingContext so OnDisappearing can call the view model without casting.
    /// </summary>
    TransactionMainPageViewModel ViewModel;

    public TransactionPage(TransactionMainPageViewModel viewModel)
    {
      InitializeComponent();
      // The constructor expects a non-null view model, since OnDisappearing dereferences this
      // field.
      BindingContext = ViewModel = viewModel;
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Runs after the base handler each time the page leaves the screen.
      ViewModel.UpdateLastSelected();
    }

    /// <summary>
    /// Page resources take precedence over application resources for the same key; returns null
    /// when neither has it, and the cast throws if the stored value is not a Style.
    /// </summary>
    Style FindStyle(string key)
    {
      object value;
      if (Resources != null && Resources.TryGetValue(key, out value))
        return (Style)value;
      if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        return (Style)value;
      return null;
    }

    ViewCell CreateTransactionCell()
    {
      var grid = new Grid
      {
        ColumnSpacing = 0,
        RowSpacing = 4,
        Padding = new Thickness(10, 6, 10, 6),
        BackgroundColor = Color.White
      };
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      // The fixed 1-unit fourth row holds only the separator line; RowSpacing of 4 still applies
      // between it and row 2.
      grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
      // Star widths are proportional, so the three columns take 60%, 30% and 10% of the width left
      // after padding.
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

      var statementDateLabel = new Label
      {
        Style = FindStyle("PAListStatmentDate"),
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.StartAndExpand,
        LineBreakMode = LineBreakMode.WordWrap
      };
      // Renders as "Statement Date: " followed by the bound value; the label spans the first two
      // columns.
      statementDateLabel.SetBinding(Label.TextProperty, "FormattedStatementDate", stringFormat: "Statement Date: {0}");
      Grid.SetRow(statementDateLabel, 0);
      Grid.SetColumn(statementDateLabel, 0);
      Grid.SetColumnSpan(statementDateLabel, 2);
      grid.Children.Add(statementDateLabel);

      var scheduledDateLabel = new Label
      {
        Style = FindStyle("PAListDetail"),
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.StartAndExpand
      };
      scheduledDateLabel.SetBinding(Label.TextProperty, "ScheduledDateLabel");
      Grid.SetRow(scheduledDateLabel, 1);
      Grid.SetColumn(scheduledDateLabel, 0);
      grid.Children.Add(scheduledDateLabel);

      var paymentMethodLabel = new Label
      {
        Style = FindStyle("PAListDetail"),
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.StartAndExpand,
        LineBreakMode = LineBreakMode.WordWrap
      };
      paymentMethodLabel.SetBinding(Label.TextProperty, "PaymentMethodType");
      Grid.SetRow(paymentMethodLabel, 2);
      Grid.SetColumn(paymentMethodLabel, 0);
      grid.Children.Add(paymentMethodLabel);

      var amountLayout = new StackLayout
      {
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.EndAndExpand
      };
      Grid.SetRow(amountLayout, 1);
      Grid.SetColumn(amountLayout, 1);
      var amountLabel = new Label
      {
        Style = FindStyle("PAListAmount")
      };
      // Formats the bound amount with two decimals after a dollar sign, e.g. 12.5 becomes
      // "$12.50".
      amountLabel.SetBinding(Label.TextProperty, "AmountPaid", stringFormat: "${0:0.00}");
      amountLayout.Children.Add(amountLabel);
      grid.Children.Add(amountLayout);

      var statusLabel = new Label
      {
        Style = FindStyle("PAListDetail"),
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.EndAndExpand,
        HorizontalTextAlignment = TextAlignment.End,
        LineBreakMode = LineBreakMode.WordWrap
      };
      // The status shares the right-hand column with the amount above it and is right-aligned so
      // both line up at the column's end.
      statusLabel.SetBinding(Label.TextProperty, "PaymentStatus");
      Grid.SetRow(statusLabel, 2);
      Grid.SetColumn(statusLabel, 1);
      grid.Children.Add(statusLabel);

      var arrowLayout = new StackLayout
      {
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.EndAndExpand
      };
      Grid.SetRow(arrowLayout, 0);
      Grid.SetColumn(arrowLayout, 2);
      // Spanning all three content rows lets the arrow centre vertically against the whole entry.
      Grid.SetRowSpan(arrowLayout, 3);
      var arrowImage = new Image
      {
        WidthRequest = 20,
        HeightRequest = 20,
        Style = FindStyle("Image_Right_Arrow"),
        Margin = new Thickness(0, 0, 0, 0)
      };
      arrowLayout.Children.Add(arrowImage);
      grid.Children.Add(arrowLayout);

      var separator = new BoxView
      {
        Color = Color.LightGray,
        HeightRequest = 1
      };
      Grid.SetRow(separator, 3);
      Grid.SetColumn(separator, 0);
      // Spans every column so the line runs the full row width beneath each entry.
      Grid.SetColumnSpan(separator, 3);
      grid.Children.Add(separator);

      return new ViewCell { View = grid };
    }
  }
}
