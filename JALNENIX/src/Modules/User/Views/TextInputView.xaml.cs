/*
 * Code-behind for a text input view. On load it focuses the text box and opens the on-screen
 * keyboard, and on each text change or keystroke it calls into the TextInputViewModel held in
 * DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Services.Keyboard.Controls;

namespace JALNENIX.Modules.User.Views
{
    public partial class TextInputView : UserControl
    {
        public TextInputView()
        {
            InitializeComponent();
        }

        private void TextInputView_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBoxControl.Focus();
            Keyboard.IsOpen = true;
        }

        private void TextBoxControl_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // DataContext can be null before binding; once set, the cast assumes it is a
            // TextInputViewModel.
            if (DataContext != null)
            {
                ((TextInputViewModel)DataContext).Validate();
            }
        }

        private void TextBoxControl_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (DataContext != null)
            {
                TextInputViewModel vm = (TextInputViewModel)DataContext;
                // Setting Handled blocks the typed character, so input is rejected whenever
                // ValidateDecimal returns true.
                e.Handled = vm.TextBoxControlViewModelValue.ValidateDecimal(vm.Message);
            }
        }
    }
}
