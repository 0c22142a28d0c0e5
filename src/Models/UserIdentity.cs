/*
 * Pairs a user id with an optional Role; either one may be null.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Models;

public class UserIdentity {
    public string? UserId { get; set; }
    public Role? Role { get; set; }
}
