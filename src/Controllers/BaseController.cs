/*
 * Reads the signed-in user's claims for derived API controllers: the first name-identifier and
 * role values, and a UserIdentity built from them with the role parsed into the Role enum.
 */
using System.Security.Claims;
using AutoWrapper.Filters;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Exceptions;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers;

[ApiController]
public class BaseController : ControllerBase
{
    protected string UserId => HttpContext.User.FindFirstValue(ClaimTypes.NameIdentifier);
    protected string UserRole => HttpContext.User.FindFirstValue(ClaimTypes.Role);

    protected UserIdentity UserIdentity
    {
        get
        {
            var name = HttpContext.User.FindFirstValue(ClaimTypes.Name);


            // A missing or unrecognised role claim fails to parse and throws AppException, so
            // UserIdentity needs a known role.
            var role = Enum.TryParse(UserRole, out Role resolvedRole) ? resolvedRole : throw new AppException("User role not found");
            var userEmail = HttpContext.User.Claims.FirstOrDefault(cl => cl.Type == ClaimTypes.Email)?.Value;
            return new UserIdentity()
            {
                UserId = UserId,
                Role = role,
            };
        }
    }
}
