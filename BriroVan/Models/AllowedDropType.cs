namespace BriroVan.Models
{
    /// <summary>
    /// Applies to fields, and AllowMultiple lets one field list several droppable object types, one
    /// attribute for each type.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class AllowedDropType : System.Attribute
    {
        /// <summary>
        /// The type of object that can be dragged and dropped onto 
        ///  this object.
        /// </summary>
        public TmObjectType ObjectType { get; set; }

        /// <summary>
        /// If true, the allowed drop is limited to re-ordering objects within
        /// a list.
        /// </summary>
        public bool ReorderOnly { get; set; }


        /// <summary>
        /// reorderOnly defaults to false, so a drop is fully allowed unless the attribute says
        /// otherwise.
        /// </summary>
        public AllowedDropType(TmObjectType objectType, bool reorderOnly=false)
        {
            this.ObjectType = objectType;
            this.ReorderOnly = reorderOnly;
        }
    }
}
