/*
 * Shows a photo preview whose binding source arrives through the Prism region context.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Prism.Common;
using Prism.Regions;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PreviewImageView.xaml.
  /// </summary>
  public partial class PreviewImageView : UserControl
  {
    public PreviewImageView()
    {
      InitializeComponent();
      // Each later change of the region context value re-targets this view's bindings.
      RegionContext.GetObservableContext(this).PropertyChanged += PreviewImageView_PropertyChanged;
    }
    private void PreviewImageView_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A null value clears DataContext; a value that is not a UserPhotoModel makes the cast
      // throw.
      var model = (UserPhotoModel)((ObservableObject<object>)sender).Value;
      this.DataContext = model;
    }
  }
}
