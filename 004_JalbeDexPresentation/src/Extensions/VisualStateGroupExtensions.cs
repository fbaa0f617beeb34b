/*
 * Looks up visual state groups and visual states on an element by name. The default helpers chain
 * element to groups named by VisualStateGroupNameExtension.Primary, then to states named by
 * VisualStateNameExtension.Primary. A null or whitespace name means no filtering. Null input, no
 * groups or no states give null, while a name that matches nothing gives an empty sequence.
 */
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.Presentation.Extensions;

internal static class VisualStateGroupExtensions
{
    public static IEnumerable<VisualStateGroup> GetDefaultVisualStateGroups(this
        FrameworkElement self)
    {
        return self.GetVisualStateGroups(VisualStateGroupNameExtension.Primary.Value);
    }

    public static IEnumerable<VisualState> GetDefaultVisualStates(this
        FrameworkElement self)
    {
        return self.GetDefaultVisualStateGroups()
            .GetVisualStates(VisualStateNameExtension.Primary.Value);
    }

    public static IEnumerable<VisualState> GetVisualStates(this
        IEnumerable<VisualStateGroup> self, string stateName)
    {
        if (self == null)
            return null;

        // Groups whose lookup returns null add nothing, so SelectMany never sees a null sequence.
        return self.SelectMany(vsg => vsg.GetVisualStates(stateName) ?? Enumerable.Empty<VisualState>());
    }

    public static IEnumerable<VisualState> GetVisualStates(this
        VisualStateGroup self, string stateName)
    {
        if (self == null)
            return null;

        var states = self.GetVisualStates();
        // Example: with stateName "" every state of the group is returned; if the group has no
        // states, states is null and so is the result.
        var visualStates = string.IsNullOrWhiteSpace(stateName) == false ? states?.Where(vs => vs.Name == stateName) : states;

        return visualStates;
    }

    public static IEnumerable<VisualStateGroup> GetVisualStateGroups(this
        FrameworkElement self, string groupName)
    {
        var visualStateGroups = VisualStateManager.GetVisualStateGroups(self);

        if (visualStateGroups == null)
            return null;

        VisualStateGroup[] visualStateGroupsArray;

        try
        {
            // ToArray forces the Cast, so a collection holding anything other than
            // VisualStateGroup throws here and is reported as null.
            visualStateGroupsArray = visualStateGroups.Cast<VisualStateGroup>().ToArray();

            if (!visualStateGroupsArray.Any())
                return null;
        }
        catch (InvalidCastException)
        {
            return null;
        }

        // Where is lazy, so a group name that matches nothing yields an empty sequence rather than
        // null.
        return string.IsNullOrWhiteSpace(groupName) == false ? visualStateGroupsArray.Where(vsg => vsg.Name == groupName) : visualStateGroupsArray;
    }

    public static IEnumerable<VisualState> GetVisualStates(this
        VisualStateGroup self)
    {
        if (self == null)
            return null;

        var visualStatesArray = self.States;

        // An empty States collection gives null, which the string overload passes on and the
        // sequence overload turns into no states.
        return visualStatesArray.Count == 0 ? null : visualStatesArray.Cast<VisualState>();
    }
}
