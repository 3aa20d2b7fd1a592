/*
 * On load, moves the product tabs off a selected tab that is not visible.
 */
using System.Windows;
using System.Windows.Controls;
using JALNENIX.Interfaces;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for ProductSelectionView.xaml.
  /// </summary>
  public partial class ProductSelectionView : UserControl
  {
    public ProductSelectionView() => InitializeComponent();

    private void ProductSelectionView_OnLoaded(object sender, RoutedEventArgs e)
    {
      if (TabControlProducts.SelectedIndex != -1)
      {
        var item = TabControlProducts.Items[TabControlProducts.SelectedIndex] as TabItem;
        // Items that are not TabItem give null and leave the selection as is.
        if (item == null)
          return;
        // This covers both Hidden and Collapsed, so a collapsed tab at index 3 sends the selection
        // to index 0.
        if (item.Visibility != Visibility.Visible)
          TabControlProducts.SelectedIndex = 0;
      }
    }
  }
}
