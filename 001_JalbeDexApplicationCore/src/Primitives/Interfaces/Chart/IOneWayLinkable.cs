/*
 * Minimal linking contract: a collection of linked models, the current linked model, and SetLink,
 * which takes a LinkType.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using System.Collections.ObjectModel;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Chart
{
    public interface IOneWayLinkable
    {
        ObservableCollection<LinkedModel> LinkedModels { get; }
        LinkedModel LinkedModel { get; set; }

        void SetLink(LinkType linkType);
    }
}
