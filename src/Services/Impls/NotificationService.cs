/*
 * Stores notifications and lets their receiver page through them and flip their read state.
 * GetAllAsync builds one query step by step, adding a filter only for each request field that is
 * set, then sorts and pages it. Save and SaveRange both map requests through ToNotification, so
 * the default category and the creation time are set the same way on either path. ToggleRead loads
 * a tracked row, checks that it exists and belongs to the caller, then saves the flipped state.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Microsoft.EntityFrameworkCore;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using System;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Com.Brimedor.Exceptions;

namespace Com.Brimedor.Services.Impls
{
    public class NotificationService : INotificationService
    {
        private readonly BrimedorContext _context;

        public NotificationService(BrimedorContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Pages the notifications the user received, newest first.
        /// </summary>
        public async Task<PaginationResult<NotificationDto>> GetAllAsync(UserIdentity user, ListNotificationRequest request)
        {
            // No tracking is needed since the rows are only read. Sender and Receiver are loaded
            // for the returned dto.
            var query = _context.Notifications.AsNoTracking()
                .Include(n => n.Sender)
                .Include(n => n.Receiver)
                .Where(n => n.ReceiverId == user.UserId);

            if (request.Category != null && request.Category.Any())
            {
                // Each category string must match a NotificationCategory name exactly, or
                // Enum.Parse throws.
                var categories = request.Category.Select(Enum.Parse<NotificationCategory>).ToList();
                query = query.Where(n => categories.Contains(n.Category));
            }
            // The flag is compared with true because it is nullable: null and false both keep
            // project and other notifications.
            if (request.OnlyProjectNotifications == true) query = query.Where(n => n.ArticleId != null);
            // IsRead true keeps rows that have a ReadAt, and false keeps those without one. Null
            // applies no filter.
            if (request.IsRead != null) query = query.Where(n => (n.ReadAt != null) == request.IsRead);

            // Id breaks ties between equal CreatedAt values, so page boundaries stay in a fixed
            // order.
            var page = await query.OrderByDescending(n => n.CreatedAt).ThenByDescending(n => n.Id)
                .ToPaginationList(request.Page, request.PageSize);
            return page.ToNotificationDto();
        }

        /// <summary>
        /// Stores one notification row from the request.
        /// </summary>
        public async Task Save(CreateNotificationRequest request)
        {
            await _context.Notifications.AddAsync(ToNotification(request));
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Stores every notification of the list with one SaveChanges.
        /// </summary>
        public async Task SaveRange(List<CreateNotificationRequest> request)
        {
            // An empty list adds nothing, and the save then writes no rows.
            await _context.Notifications.AddRangeAsync(request.Select(ToNotification));
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Only the receiver may mark a notification read or unread.
        /// </summary>
        public async Task<NotificationDto> ToggleRead(UserIdentity user, long id)
        {
            // The row is loaded with tracking so that SaveChangesAsync writes the ReadAt change
            // below.
            var notification = await _context.Notifications
                .Include(n => n.Sender)
                .Include(n => n.Receiver)
                .SingleOrDefaultAsync(n => n.Id == id);

            // The existence check comes first, so an unknown id gives NotFound rather than
            // Forbidden.
            if (notification == null) throw new NotFoundException("Notification not found");
            if (notification.ReceiverId != user.UserId) throw new ForbiddenException("Not your notification");

            // A null ReadAt becomes now, and any set value becomes null.
            notification.ReadAt = notification.ReadAt == null ? DateTime.UtcNow : null;
            await _context.SaveChangesAsync();
            return notification.ToNotificationDto();
        }

        /// <summary>
        /// CreatedAt comes from the server clock, and a request without a category gets
        /// INFORMATION.
        /// </summary>
        private static Notification ToNotification(CreateNotificationRequest request) => new Notification
        {
            Subject = request.Subject,
            Content = request.Content,
            Category = request.Category ?? NotificationCategory.INFORMATION,
            ArticleId = request.ArticleId,
            SenderId = request.SenderId,
            ReceiverId = request.ReceiverId,
            CreatedAt = DateTime.UtcNow
        };
    }
}
