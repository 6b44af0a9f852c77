// Stand-in for stdole.IPictureDisp (stdole.dll), the OLE picture that a ribbon loadImage callback
// returns. The add-ins only pass it on, so it has no members here.
namespace stdole
{
    public interface IPictureDisp
    {
    }
}
