/*
 * Four staging kinds; Default is 0, so an unset field reads as Default.
 */
namespace JsonDataClass.Standard
{
    public enum StagingType
    {
        Default,
        Receiving,
        Issuance,
        Picking,
    }
}
