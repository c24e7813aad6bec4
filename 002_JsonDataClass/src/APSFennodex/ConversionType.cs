/*
 * Two conversion kinds: QCON has value 0 and ECON has value 1.
 */
namespace JsonDataClass.APSFennodex
{
    public enum ConversionType
    {
        QCON,
        ECON
    }
}
