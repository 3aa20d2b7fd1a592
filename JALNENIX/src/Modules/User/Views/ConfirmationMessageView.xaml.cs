/*
 * Loads the confirmation message view's XAML layout and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationMessageView.xaml
    /// </summary>
    public partial class ConfirmationMessageView : UserControl
    {

        public ConfirmationMessageView()
        {
            InitializeComponent();
        }



    }
}
