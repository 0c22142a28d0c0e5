/*
 * Lists user roles from 1 to 5; these are the values the controller passes to its Authorize
 * attribute.
 */
namespace Com.Brimedor.Domains.Enums
{
    public enum Role
    {
        USER = 1,
        BUSINESSOWNER = 2,
        MODERATOR = 3,
        SCIENTIFICCOMMITTEE = 4,
        SUPERADMIN = 5
    }
}
