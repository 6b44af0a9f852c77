/*
 * Codes for server messages, numbered from 1, so 0 matches no code.
 */
namespace BriroVan.Models
{
    public enum ServerMessageCode
    {
        ServerErrorMessage = 1,
        WorkpaperCheckoutBeforeSave,
        SignalRCouldNotReconnect,
        CouldNotCheckout,
        ConcurrencyErrorDocumentHasBeenModified,
        ClientServerCommErrorFailure,
    }
}
