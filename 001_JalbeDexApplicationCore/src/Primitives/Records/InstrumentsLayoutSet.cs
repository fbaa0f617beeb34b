/*
 * Describes an instrument layout as a layout type, a list of content GUIDs and a chart position,
 * which is Bottom when the caller omits it.
 */
using System;
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;

#nullable disable

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public record struct InstrumentsLayoutSet(ControlsLayoutType LayoutType, List<Guid> ContentGuids, ChartPosition ChartPosition = ChartPosition.Bottom)
    {
        public ControlsLayoutType LayoutType { readonly get; set; } = LayoutType;
        /// <summary>
        /// Generated equality compares this list by reference, so two sets holding the same GUIDs
        /// in separate lists are unequal.
        /// </summary>
        public List<Guid> ContentGuids { readonly get; set; } = ContentGuids;
        public ChartPosition ChartPosition { readonly get; set; } = ChartPosition;
    }
}
