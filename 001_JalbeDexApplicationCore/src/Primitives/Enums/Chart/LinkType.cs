/*
 * Selects which link group a view joins: None, automatic, or one of twenty numbered groups.
 */
namespace JalbeDex.ApplicationCore.Primitives.Enums.Chart
{
    public enum LinkType
    {
        None,
        LinkAuto,
        /// <summary>
        /// Link1 has value 2 because None and LinkAuto come first, so LinkN equals N + 1 and Link20
        /// is 21.
        /// </summary>
        Link1,
        Link2,
        Link3,
        Link4,
        Link5,
        Link6,
        Link7,
        Link8,
        Link9,
        Link10,
        Link11,
        Link12,
        Link13,
        Link14,
        Link15,
        Link16,
        Link17,
        Link18,
        Link19,
        Link20
    }
}
