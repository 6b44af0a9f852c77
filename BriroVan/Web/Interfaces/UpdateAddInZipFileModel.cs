/*
 * Wraps a stream; nothing here opens or disposes it.
 */
using System.IO;


namespace BriroVan.Web.Interfaces
{
    public class UpdateAddInZipFileModel
    {
        public Stream Stream { get; set; }
    }
}
