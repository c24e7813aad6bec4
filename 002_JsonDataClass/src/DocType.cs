/*
 * Two document kinds: SIA has value 0 and Normal has value 1.
 */
namespace JsonDataClass
{
    public enum DocType
    {
        SIA,
        Normal
    }
}
