/*
 * Three processing periods: Daily (0), Monthly (1) and Yearly (2).
 */
namespace JsonDataClass.Standard
{
    public enum AnalyticProcessType
    {
        Daily,
        Monthly,
        Yearly
    }
}
