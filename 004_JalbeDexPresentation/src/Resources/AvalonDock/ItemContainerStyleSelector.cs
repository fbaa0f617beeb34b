/*
 * Chooses the container style for docking items: an InternalTabViewModel gets DocumentStyle or
 * ToolStyle by its TabType, and any other item gets the base StyleSelector result.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.Presentation.ViewModels.Main;
using System.Windows;
using System.Windows.Controls;

namespace JalbeDex.Presentation.Resources.AvalonDock;

public class ItemContainerStyleSelector : StyleSelector
{
    public Style? ToolStyle { get; set; }
    public Style? DocumentStyle { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        if (item is not InternalTabViewModel tabViewModel)
            return base.SelectStyle(item, container);

        // If the matching style property is unset, null is returned for that tab type instead of
        // the base result.
        return tabViewModel.TabType switch
        {
            InternalTabType.Document => DocumentStyle,
            InternalTabType.Tool => ToolStyle,
            _ => base.SelectStyle(item, container),
        };
    }
}
