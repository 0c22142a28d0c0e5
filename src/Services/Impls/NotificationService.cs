using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Data;
using Microsoft.EntityFrameworkCore;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Domains.Models.Requests.DataTable;
using Com.Brimedor.Domains.Responses;
using Com.Brimedor.Domains.Wrapper;
using Com.Brimedor.Models;
using Com.Brimedor.Models.DataTable;
using Com.Brimedor.Models.Pagination;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Models.Query;
using Com.Brimedor.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Com.Brimedor.Services.Impls
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Returns an empty page for every user and request, so paging values are the defaults of
        /// PaginationResult.
        /// </summary>
        public async Task<PaginationResult<NotificationDto>> GetAllAsync(UserIdentity user, ListNotificationRequest request)
        {
            return await Task.FromResult(new PaginationResult<NotificationDto>());
        }

        /// <summary>
        /// Nothing is persisted; the call completes straight away.
        /// </summary>
        public async Task Save(CreateNotificationRequest request)
        {
            await Task.FromResult(true);
        }

        /// <summary>
        /// The list is not read, so an empty, null or duplicate-filled list all behave the same.
        /// </summary>
        public async Task SaveRange(List<CreateNotificationRequest> request)
        {
            await Task.FromResult(true);
        }

        /// <summary>
        /// Gives back a new NotificationDto and does not check that the id belongs to the user or
        /// change any read state.
        /// </summary>
        public async Task<NotificationDto> ToggleRead(UserIdentity user, long id)
        {
            return await Task.FromResult(new NotificationDto());
        }
    }
}
