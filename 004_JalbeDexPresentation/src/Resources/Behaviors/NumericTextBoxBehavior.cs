using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace JalbeDex.Presentation.Resources.Behaviors;

/// <summary>
/// Lets a TextBox take only a non-negative decimal number: digits and one decimal separator (a
/// dot or a comma), typed or pasted.
/// </summary>
public class NumericTextBoxBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewTextInput += OnPreviewTextInput;
        DataObject.AddPastingHandler(AssociatedObject, OnPasting);
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
        DataObject.RemovePastingHandler(AssociatedObject, OnPasting);
        base.OnDetaching();
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = !IsValid(ProposedText(e.Text));
    }

    private void OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetData(typeof(string)) is not string pasted || !IsValid(ProposedText(pasted)))
            e.CancelCommand();
    }

    /// <summary>
    /// The text the box would hold once the input replaces the current selection.
    /// </summary>
    private string ProposedText(string input)
    {
        var textBox = AssociatedObject;
        return textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, input);
    }

    private static bool IsValid(string text)
    {
        if (text.Length == 0)
            return true;

        var separators = text.Count(c => c is '.' or ',');
        return separators <= 1 && text.All(c => char.IsDigit(c) || c is '.' or ',');
    }
}
