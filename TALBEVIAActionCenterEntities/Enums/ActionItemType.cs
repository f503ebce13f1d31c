/*
 * Names the kinds of action item; the values travel as their integers.
 */
namespace TALBEVIA.ActionCenter.Entities.Enums
{
    public enum ActionItemType
    {
        None,
        Prebilling,
        UtilityAlert,
        MissingBill
    }
}
