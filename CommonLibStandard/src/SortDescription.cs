/*
 * Names a property to sort by and the direction to sort it in.
 */
namespace CommonLibStandard
{
    public class SortDescription
    {
        public string SortPropertyName { get; set; }
        public eListSortDirection SortOrder { get; set; }
    }
}
