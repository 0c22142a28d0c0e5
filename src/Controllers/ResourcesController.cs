/*
 * Lets callers list resources and add one by label, passing each request straight to the common
 * service and returning its result unchanged with status 200.
 */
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
    /// Takes ICommonService, not a resource-specific interface.
    /// </summary>
    private readonly ICommonService _resourceService;

    /// <summary>
    /// The logger is accepted but not kept.
    /// </summary>
    public ResourcesController(ILogger<ResourcesController> logger, ICommonService Resourceservice)
    {
        _resourceService = Resourceservice;
    }

    [Authorize]
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<string>), 200)]
    public async Task<IActionResult> GetResources()
    {
        return Ok(await _resourceService.GetResources());
    }

    [Authorize]
    [HttpPost]
    [ProducesResponseType(typeof(IEnumerable<string>), 200)]
    public async Task<IActionResult> AddResource([FromBody] ResourceRequest request)
    {
        // Only the request's Label reaches the service, and the response is whatever AddResource
        // returns.
        return Ok(await _resourceService.AddResource(request.Label));
    }

}
