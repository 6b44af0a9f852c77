/*
 * Message severities, from Error at 0 down to Debug at 3.
 */
namespace BriroVan.Models
{
    public enum ServerMessageLevel {
        Error,
        Warning,
        Information,
        Debug
    }
}
