/*
 * Quick-action kinds, from functions and flow fields to offline HTML or ZPL printing and editing.
 */
namespace AldeLin.List
{
    public enum QuickActionType
    {
        None,
        Function,
        Button,
        FlowFieldCard,
        FlowFieldList,
        FlowFieldReport,
        OfflinePrintingHtml,
        OfflinePrintingZpl,
        Edit
    }
}
