/*
 * Type tags for JSONValue, one for each kind of JSON value.
 */
namespace IXBERO.Cloud.Boomlagoon.JSON
{
    public enum JSONValueType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null
    }
}
