/*
 * Lists object status values, numbered 1 to 6 in declared order, each tagged with an Svg attribute
 * naming its status icon.
 */
namespace BriroVan.Models
{
    public enum ObjectState
    {
        [Svg("icon-status-not-started")]
        NotStarted = 1,

        [Svg("icon-status-in-progress")]
        InProgress,

        [Svg("icon-status-complete")]
        Completed,

        [Svg("icon-status-implemented")]
        Implemented,

        [Svg("icon-status-reviewed")]
        Reviewed,

        [Svg("icon-status-closed")]
        Closed,
    }
}
