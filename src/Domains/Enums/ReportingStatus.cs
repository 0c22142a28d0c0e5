/*
 * Holds a report's review state, numbered 1 to 3 with 0 left unnamed.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum ReportingStatus
    {
        PENDING = 1,
        APPROVED = 2,
        REJECTED = 3
    }
}
