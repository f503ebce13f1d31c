// Stand-in for Telerik UI for Xamarin's SortOrder.
namespace Telerik.XamarinForms.Common
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
