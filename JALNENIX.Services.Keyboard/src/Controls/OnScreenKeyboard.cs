/*
 * Builds a touch keyboard popup whose key presses go to whichever TextBox or PasswordBox has
 * keyboard focus. The constructor lays out four rows of character keys plus a bottom row with
 * Shift, Space, Backspace and Close, and keeps the letter keys in a list for Shift. Character keys
 * and Space send their text as a text composition. Backspace runs the editing command on the box.
 * Close and unloading only hide the popup. If no text box has focus when a key is pressed, nothing
 * happens.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace JALNENIX.Services.Keyboard.Controls
{
    /// <summary>
    /// Touch keyboard in a popup: set IsOpen to show it. Its keys type into the focused TextBox or
    /// PasswordBox; the keys take no focus, so the box keeps it.
    /// </summary>
    public class OnScreenKeyboard : Popup
    {
        private static readonly string[] Rows = { "1234567890", "qwertyuiop", "asdfghjkl@", "zxcvbnm.-_" };
        private readonly List<Button> _letterKeys = new();
        private bool _shift;

        public OnScreenKeyboard()
        {
            StackPanel rows = new();
            foreach (string row in Rows)
            {
                StackPanel keys = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                foreach (char c in row)
                {
                    // The handler reads the key's current Content rather than the captured
                    // character, so after Shift changes a letter's case the typed character
                    // follows it.
                    Button key = CreateKey(c.ToString(), 60, (s, e) => TypeText(((Button)s).Content.ToString()));
                    // Only letters go into the Shift list; digits and the symbol keys have no case
                    // and stay the same.
                    if (char.IsLetter(c))
                    {
                        _letterKeys.Add(key);
                    }
                    keys.Children.Add(key);
                }
                rows.Children.Add(keys);
            }

            StackPanel bottom = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            bottom.Children.Add(CreateKey("Shift", 120, (s, e) => OnShift()));
            bottom.Children.Add(CreateKey(" ", 300, (s, e) => TypeText(" ")));
            bottom.Children.Add(CreateKey("\u232B", 120, (s, e) => OnBackspace()));
            // Closing only hides the popup, so the Shift state and the case of the letters carry
            // over to the next time it opens.
            bottom.Children.Add(CreateKey("\u2715", 120, (s, e) => IsOpen = false));
            rows.Children.Add(bottom);

            Child = new Border
            {
                Background = Brushes.WhiteSmoke,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6),
                Child = rows
            };

            // A popup outlives the view that holds it: it closes with that view.
            Unloaded += (s, e) => IsOpen = false;
        }

        private static Button CreateKey(string text, double width, RoutedEventHandler click)
        {
            Button key = new() { Content = text, Width = width, Height = 60, Margin = new Thickness(3), FontSize = 24, Focusable = false };
            key.Click += click;
            return key;
        }

        /// <summary>
        /// Sends the text as typed input, so the box's own input handlers (e.g. validation) see it.
        /// </summary>
        private static void TypeText(string text)
        {
            if (FocusedBox() is IInputElement box)
            {
                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, box, text));
            }
        }

        private static void OnBackspace()
        {
            if (FocusedBox() is IInputElement box)
            {
                // Deleting is an editing command rather than text input, so it is run on the box
                // instead of being sent as a composition like the other keys.
                EditingCommands.Backspace.Execute(null, box);
            }
        }

        /// <summary>
        /// Shift is a toggle that stays on until it is pressed again; typing a letter does not
        /// reset it.
        /// </summary>
        private void OnShift()
        {
            _shift = !_shift;
            foreach (Button key in _letterKeys)
            {
                string text = key.Content.ToString();
                key.Content = _shift ? text.ToUpperInvariant() : text.ToLowerInvariant();
            }
        }

        private static IInputElement FocusedBox()
        {
            IInputElement focused = System.Windows.Input.Keyboard.FocusedElement;
            // When any other element has focus, or none does, this returns null, so TypeText and
            // OnBackspace do nothing.
            return focused is TextBox || focused is PasswordBox ? focused : null;
        }
    }
}
