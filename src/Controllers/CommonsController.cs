using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Com.Brimedor.Domains.Attributes;
using Com.Brimedor.Exceptions;

namespace Com.Brimedor.Controllers;

[Route("[controller]")]
[ApiController]

public class CommonsController : BaseController
{
    private readonly ICommonService _commonService;

    /// <summary>
    /// The logger is accepted but not stored.
    /// </summary>
    public CommonsController(ILogger<CommonsController> logger, ICommonService commonService)
    {
        _commonService = commonService;
    }

    /// <summary>
    /// Sends back the stored file of a document, or redirects to the address of one recorded by URL.
    /// </summary>
    [Authorize]
    [HttpGet("document/{id}")]
    public async Task<IActionResult> GetDocument(long id)
    {
        var file = await _commonService.GetDocumentPath(id) ?? throw new NotFoundException("Document not found");
        if (file.Path == null)
            return Redirect(file.SourceUrl ?? throw new NotFoundException("Document not found"));
        return PhysicalFile(Path.GetFullPath(file.Path), "application/octet-stream", file.Name);
    }

    /// <summary>
    /// Stores the file under the documents folder and records it as a document.
    /// </summary>
    [Authorize]
    [HttpPost("document")]
    [ProducesResponseType(typeof(FileDtoOut), 200)]
    public async Task<IActionResult> Upload([FromForm] UploadRequest request)
    {
        return Ok(await _commonService.UploadFileAsync(request));
    }
}
