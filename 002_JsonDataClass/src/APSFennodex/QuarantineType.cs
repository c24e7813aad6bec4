/*
 * Two quarantine kinds: QUARANTINE (value 0) and SALES_RETURN (value 1).
 */
namespace JsonDataClass.APSFennodex
{
    public enum QuarantineType
    {
        QUARANTINE,
        SALES_RETURN
    }
}
