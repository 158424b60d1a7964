/*
 * Editor kinds for a property: default, date and time variants, and collection.
 */
namespace Lib.NetExtension.Attributes.Editor
{
    public enum EditorType
    {
        Default,
        Date,
        DateYearAndMonth,
        DateTime,
        Time,
        TimeHourAndMinute,
        
        Collection,
    }
}
