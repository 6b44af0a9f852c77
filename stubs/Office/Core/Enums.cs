// Stand-in for the enumerations of Microsoft.Office.Core (office.dll) that the add-ins use.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// A COM tri-state boolean: true is -1.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoShapeType
    {
        msoPicture = 13
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2
    }

    /// <summary>
    /// The type of a custom document property.
    /// </summary>
    public enum MsoDocProperties
    {
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeString = 4
    }
}
