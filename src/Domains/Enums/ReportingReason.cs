/*
 * Lists reasons for a report as three members numbered from 1, so 0 is left unnamed.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum ReportingReason
    {
        REASON1 = 1,
        REASON2 = 2,
        REASON3 = 3
    }
}
