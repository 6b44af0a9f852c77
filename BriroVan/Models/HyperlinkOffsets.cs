/*
 * Names positions, numbered 0 to 5, of the parts of a hyperlink.
 */
using Newtonsoft.Json;

namespace BriroVan.Models
{
    public enum HyperlinkOffsets
    {
        Http = 0,
        HostFolder = 1,
        WorkpaperId = 2,
        GroupId = 3,
        LinkGuid = 4,
        LinkInvisible = 5,
    }
}
