/*
 * Converts Notification entities for the API in one-item, list and page forms. Category becomes
 * its string form, the article is carried only as ArticleId, and both users go through the light
 * user view. The list form maps lazily through Select and the page form through
 * PaginationResult.Map.
 */
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using System.Data;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    /// <summary>
    /// Maps notifications for the API. Sender and Receiver must be loaded; a null user inside is
    /// passed on as null.
    /// </summary>
    public static class NotificationAssembler
    {
        public static NotificationDto ToNotificationDto(this Notification u)
        {
            if (u is null)
            {
                return null;
            }

            return new NotificationDto
            {
                Id = u.Id,
                Subject = u.Subject,
                Content = u.Content,
                Category = u.Category.ToString(),
                ReadAt = u.ReadAt,
                CreatedAt = u.CreatedAt,
                ArticleId = u.ArticleId,
                Sender = u.Sender.ToUserLightDto(),
                Receiver = u.Receiver.ToUserLightDto()
            };
        }

        /// <summary>
        /// Deferred: each enumeration builds new DTOs, and a null source gives null.
        /// </summary>
        public static IEnumerable<NotificationDto> ToNotificationDto(this IEnumerable<Notification> j)
            => j?.Select(u => u.ToNotificationDto());

        /// <summary>
        /// A null page gives null; otherwise each item passes through ToNotificationDto.
        /// </summary>
        public static PaginationResult<NotificationDto> ToNotificationDto(this PaginationResult<Notification> j)
            => j?.Map(u => u.ToNotificationDto());
    }
}
