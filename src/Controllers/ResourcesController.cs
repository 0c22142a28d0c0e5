using Com.Brimedor.Domains.Attributes;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers;

[Route("[controller]")]
[ApiController]

public class ResourcesController : BaseController
{
    /// <summary>
    /// Takes ICommonService, not a resource-specific interface; neither argument is kept in a
    /// field.
    /// </summary>
    public ResourcesController(ILogger<ResourcesController> logger, ICommonService Resourceservice)
    {
    }

}
