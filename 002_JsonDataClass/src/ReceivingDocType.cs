/*
 * Two receiving document kinds: Generate (0) and Pairing (1).
 */
namespace JsonDataClass
{
    public enum ReceivingDocType
    {
        Generate,
        Pairing
    }
}
