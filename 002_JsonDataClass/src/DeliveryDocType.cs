/*
 * Three delivery document kinds: Auto (0), Picking (1) and Issuance (2).
 */
namespace JsonDataClass
{
    public enum DeliveryDocType
    {
        Auto,
        Picking,
        Issuance
    }
}
