/*
 * Lists notification categories; values start at 1, which leaves 0 unnamed.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum NotificationCategory
    {
        PROJECT_SUBMISSION = 1,
        INFORMATION = 2,
        INTERATION = 3,
        CONTRIBUTION_REQUEST = 4,
        PROJECT = 5
    }
}
