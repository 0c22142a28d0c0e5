using System.Security.Claims;
using Com.Brimedor.Domains.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Com.Brimedor.Domains.Attributes;

/// <summary>
/// Lets through a signed-in caller whose role is one of the given roles, or any signed-in caller
/// when none is given; an action marked AllowAnonymous is always let through.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class AuthorizeAttribute(params Role[] roles) : Attribute, IAuthorizationFilter
{
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any()) return;

        var user = context.HttpContext.User;
        if (user.Identity?.IsAuthenticated != true)
            context.Result = new UnauthorizedResult();
        else if (roles.Length > 0 && !roles.Any(r => r.ToString() == user.FindFirstValue(ClaimTypes.Role)))
            context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
    }
}
