using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LayUI.Wpf.Enum;

namespace LayUI.Wpf.Extend
{
    /// <summary>
    /// Limits what a text box admits. With InputType.Number only digits can be typed or pasted;
    /// InputType.Text admits anything.
    /// </summary>
    public static class LayTextBoxHelper
    {
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.RegisterAttached("InputType", typeof(InputType), typeof(LayTextBoxHelper),
                new PropertyMetadata(InputType.Text, OnInputTypeChanged));

        public static void SetInputType(TextBox textBox, InputType value)
        {
            textBox.SetValue(InputTypeProperty, value);
        }

        private static void OnInputTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox textBox) return;
            // The handlers are removed first, so setting the type again does not hook them twice.
            textBox.PreviewTextInput -= TextBox_PreviewTextInput;
            textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            DataObject.RemovePastingHandler(textBox, TextBox_Pasting);
            if ((InputType)e.NewValue == InputType.Number)
            {
                textBox.PreviewTextInput += TextBox_PreviewTextInput;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                DataObject.AddPastingHandler(textBox, TextBox_Pasting);
                // An IME would pass other characters around PreviewTextInput.
                System.Windows.Input.InputMethod.SetIsInputMethodEnabled(textBox, false);
            }
            else
            {
                System.Windows.Input.InputMethod.SetIsInputMethodEnabled(textBox, true);
            }
        }

        private static bool IsDigits(string text)
        {
            return text.All(char.IsAsciiDigit);
        }

        private static void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !IsDigits(e.Text);
        }

        // A text box types a space without raising PreviewTextInput, so it is stopped as a key.
        private static void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Space) e.Handled = true;
        }

        private static void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!(e.DataObject.GetData(typeof(string)) is string text) || !IsDigits(text))
                e.CancelCommand();
        }
    }
}
