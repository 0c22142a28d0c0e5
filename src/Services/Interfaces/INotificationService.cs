/*
 * Declares notification storage and reading: it saves one request or a list of them, pages the
 * caller's notifications, and toggles one notification's read flag, which returns a
 * NotificationDto.
 */
using System.Collections.Generic;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Interfaces;
public interface INotificationService
{
    public Task Save(CreateNotificationRequest request);
    public Task SaveRange(List<CreateNotificationRequest> request);
    public Task<PaginationResult<NotificationDto>> GetAllAsync(UserIdentity userIdentity, ListNotificationRequest request);
    public Task<NotificationDto> ToggleRead(UserIdentity user, long id);
}
