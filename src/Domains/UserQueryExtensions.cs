using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains;

public static class UserQueryExtensions
{
    /// <summary>
    /// Users of one of the roles; all users when no role is given.
    /// </summary>
    public static IQueryable<User> FilterByRole(this IQueryable<User> query, List<Role?> roles)
        => roles == null || roles.Count == 0 ? query : query.Where(u => roles.Contains(u.Role));

    public static IQueryable<User> FilterByRole(this IQueryable<User> query, string role)
    {
        if (string.IsNullOrEmpty(role)) return query;

        var value = Enum.Parse<Role>(role);
        return query.Where(u => u.Role == value);
    }
}
