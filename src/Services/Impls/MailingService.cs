using MimeKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Com.Brimedor.Data;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Extensions;
using Com.Brimedor.Models.DataTable;
using Com.Brimedor.Models.Pagination;
using Microsoft.Extensions.Caching.Distributed;

using Com.Brimedor.Utilities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Query;
using Com.Brimedor.Domains.Responses;
using Com.Brimedor.Domains.Wrapper;
using Com.Brimedor.Domains.Queries;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Impls
{
    public class MailingService : IMailingService
    {        
        /// <summary>
        /// Only the subject is set, from the display name of the notification type; the object and
        /// the call-to-action flag do not change the result.
        /// </summary>
        public MailContentDto CreateMailContent<T>(T obj, NotificationType notificationType, bool withCta = false) where T : class
        {
            MailContentDto dto = new MailContentDto();
            dto.Subject = notificationType.GetDisplayName();

            return dto;
        }

        /// <summary>
        /// Returns a fresh NotifContentDto with default values; neither the object nor the type is
        /// read.
        /// </summary>
        public NotifContentDto CreateNotifContent<T>(T obj, NotificationType notificationType) where T : class
        {
            NotifContentDto dto = new NotifContentDto();            

            return dto;
        }
        

        /// <summary>
        /// The one-time code is not placed in the returned content.
        /// </summary>
        public MailContentDto CreateOtpContent(string otp)
        {   
            return new MailContentDto();;
        }

        /// <summary>
        /// Returns null, so every caller must handle a missing ScheduledMail instead of assuming a
        /// saved record.
        /// </summary>
        public async Task<Com.Brimedor.Entities.ScheduledMail> InsertNewMail(Com.Brimedor.Models.Request.ScheduledMailCreateRequest request)
        {
            return null;
        }

        /// <summary>
        /// The user argument is not read; the content comes back with default values.
        /// </summary>
        public MailContentDto CreateNewUserMailContent(Com.Brimedor.Domains.Entities.User user)
        {
            MailContentDto dto = new MailContentDto();

            return dto;
        }
    }
}
