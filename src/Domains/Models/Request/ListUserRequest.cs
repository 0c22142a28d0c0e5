/*
 * Extends PaginationRequest with user filters; unlike the other list requests, Role binds typed
 * nullable enum values instead of strings.
 */
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Request;

namespace Com.Brimedor.Domains.Models.Request;

public class ListUserRequest : PaginationRequest
{
     public string Search { get; set; }
     public bool PorteurProjetOnly { get; set; } = false;
     public List<Domains.Enums.Role?> Role { get; set; } 
}
