/*
 * Two reservation order kinds: Auto (0) and Manual (1).
 */
namespace JsonDataClass
{
    public enum ReservationOrderType
    {
        Auto,
        Manual
    }
}
