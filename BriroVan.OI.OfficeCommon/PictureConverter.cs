using System.Drawing;
using System.Windows.Forms;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// Turns an image into the OLE picture that a ribbon image callback returns. AxHost holds the
    /// conversion, as a protected member, which is why this class derives from it.
    /// </summary>
    internal class PictureConverter : AxHost
    {
        private PictureConverter() : base(string.Empty)
        {
        }

        public static stdole.IPictureDisp ImageToPictureDisp(Image image)
        {
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
