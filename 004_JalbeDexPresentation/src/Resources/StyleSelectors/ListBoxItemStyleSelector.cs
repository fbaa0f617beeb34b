/*
 * Chooses a list item style: items that implement IPaidFeature and report IsPaidFeature get
 * RestrictableStyle, falling back to DefaultStyle when that is unset, and every other item gets
 * DefaultStyle.
 */
using System.Windows;
using System.Windows.Controls;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;

namespace JalbeDex.Presentation.Resources.StyleSelectors;

public class ListBoxItemStyleSelector : StyleSelector
{
    public required Style DefaultStyle { get; set; }

    public Style RestrictableStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is IPaidFeature { IsPaidFeature: true })
        {
            return RestrictableStyle ?? DefaultStyle;
        }

        return DefaultStyle;
    }
}
