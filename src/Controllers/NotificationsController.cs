using Com.Brimedor.Domains.Attributes;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Models.Response;
using Microsoft.AspNetCore.Mvc;

namespace Com.Brimedor.Controllers;

[Route("[controller]")]
[ApiController]

public class NotificationsController : BaseController
{
    private readonly INotificationService _notificationService;

    /// <summary>
    /// The logger is received but discarded; keep parameter order
    /// matching registrations in the container.
    /// </summary>
    public NotificationsController(ILogger<NotificationsController> logger, INotificationService Notificationservice)
    {
        _notificationService = Notificationservice;
    }

    /// <summary>
    /// The caller's received notifications, filtered by category, project and read state.
    /// </summary>
    [Authorize]
    [HttpGet]
    [ProducesResponseType(typeof(PaginationResult<NotificationDto>), 200)]
    public async Task<IActionResult> GetAll([FromQuery] ListNotificationRequest request)
    {
        return Ok(await _notificationService.GetAllAsync(UserIdentity, request));
    }

    /// <summary>
    /// Marks one of the caller's notifications read, or unread when it was read.
    /// </summary>
    [Authorize]
    [HttpPut("{id}/toggle-read")]
    [ProducesResponseType(typeof(NotificationDto), 200)]
    public async Task<IActionResult> ToggleRead(long id)
    {
        return Ok(await _notificationService.ToggleRead(UserIdentity, id));
    }
}
