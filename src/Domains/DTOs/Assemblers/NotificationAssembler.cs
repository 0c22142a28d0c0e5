using Com.Brimedor.Domains.DateHandler;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Brimedor.Domains.Helpers;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using System.Data;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    /// <summary>
    /// Maps notifications for the API. Source and Destination must be loaded; a null user inside is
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
                NotificationId = u.NotificationId,
                Title = u.Title,
                Content = u.Title,
                Type = u.Type,
                Status = u.Status,
                UpdatedDate = u.UpdatedDate,
                CreatedDate = u.CreatedDate,
                Announcement = u.Announcement,
                Source = u.Source.ToUserLightDto(),
                Destination = u.Destination.ToUserLightDto(),
                ExtraArg = u.ExtraArg
            };
        }

        public static IEnumerable<NotificationDto> ToNotificationDto(this IEnumerable<Notification> j)
            => j?.Select(u => u.ToNotificationDto());

        public static PaginationResult<NotificationDto> ToNotificationDto(this PaginationResult<Notification> j)
            => j?.Map(u => u.ToNotificationDto());
    }
}
