using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers;

[Route("[controller]")]
[ApiController]

public class CommonsController : BaseController
{
    /// <summary>
    /// Both injected arguments are accepted but not stored, so no action here can use them.
    /// </summary>
    public CommonsController(ILogger<CommonsController> logger, ICommonService commonService)
    {
    }
}
