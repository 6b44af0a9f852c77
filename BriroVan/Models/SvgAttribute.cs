namespace BriroVan.Models
{
    /// <summary>
    /// Names the SVG status icon that stands for a field of an enumeration such as ObjectState.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SvgAttribute : System.Attribute
    {
        /// <summary>
        /// The icon's name, for example "icon-status-in-progress".
        /// </summary>
        public string Name { get; set; }

        public SvgAttribute(string name)
        {
            this.Name = name;
        }
    }
}
