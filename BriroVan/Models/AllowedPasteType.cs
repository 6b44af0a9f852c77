namespace BriroVan.Models
{
    /// <summary>
    /// Repeat this attribute on a field to allow more than one object type to be pasted onto it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class AllowedPasteType : System.Attribute
    {
        /// <summary>
        /// The type of object that can be cut or copied and then pasted 
        ///  onto this object.
        /// </summary>
        public TmObjectType ObjectType { get; set; }

        public AllowedPasteType(TmObjectType objectType)
        {
            this.ObjectType = objectType;
        }
    }
}
