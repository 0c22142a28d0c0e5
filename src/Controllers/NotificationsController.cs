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
    /// <summary>
    /// The logger and notification service are received but discarded; keep parameter order
    /// matching registrations in the container.
    /// </summary>
    public NotificationsController(ILogger<NotificationsController> logger, INotificationService Notificationservice)
    {
    }
}
