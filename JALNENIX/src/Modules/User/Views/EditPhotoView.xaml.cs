/*
 * Loads the photo editing view's XAML layout; the constructor adds no behaviour beyond
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using JALNENIX.Infrastructure.Controls;
using JALNENIX.Modules.User.ViewModels;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for EditPhotoView.xaml
    /// </summary>
    public partial class EditPhotoView : UserControl
    {


        public EditPhotoView()
        {
            InitializeComponent();
        }

    }
}
