using MimeKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Extensions;
using Microsoft.Extensions.Caching.Distributed;

using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using com.brimedor.Models;
using Com.Brimedor.Infrastructure;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Services.Impls
{
    public class MailingService : IMailingService
    {        
        private readonly BrimedorContext _context;
        private readonly AppSettings _settings;

        public MailingService(BrimedorContext context, IOptions<AppSettings> settings)
        {
            _context = context;
            _settings = settings.Value;
        }

        /// <summary>
        /// The subject is the display name of the notification type; the body names the object by
        /// its title or name, and the call to action adds the link to the site.
        /// </summary>
        public MailContentDto CreateMailContent<T>(T obj, NotificationType notificationType, bool withCta = false)
        {
            MailContentDto dto = new MailContentDto();
            dto.Subject = notificationType.GetDisplayName();
            dto.Content = $"{dto.Subject}: {NameOf(obj)}";
            if (withCta) dto.Content += $"\n{_settings.PublicUrl}";

            return dto;
        }

        /// <summary>
        /// The subject is the display name of the notification type, the content the object's title
        /// or name.
        /// </summary>
        public NotifContentDto CreateNotifContent<T>(T obj, NotificationType notificationType)
        {
            NotifContentDto dto = new NotifContentDto();            
            dto.Subject = notificationType.GetDisplayName();
            dto.Content = NameOf(obj);

            return dto;
        }
        

        /// <summary>
        /// The one-time code is the body of the mail.
        /// </summary>
        public MailContentDto CreateOtpContent(string otp)
        {   
            return new MailContentDto { Subject = "One-time code", Content = otp };
        }

        /// <summary>
        /// Stores the mail for the scheduler to send after Delay seconds.
        /// </summary>
        public async Task<Com.Brimedor.Entities.ScheduledMail> InsertNewMail(Com.Brimedor.Models.Request.ScheduledMailCreateRequest request)
        {
            var mail = new ScheduledMail
            {
                Subject = request.Subject,
                Content = request.Content,
                Attachment = request.Attachment,
                NameSender = request.NameSender ?? Constants.DEFAULT_NAMESENDER,
                EmailSender = request.EmailSender,
                EmailReceivers = request.EmailReceivers,
                ScheduledSendDate = DateTime.UtcNow.AddSeconds(request.Delay),
                Status = MailStatus.INPROGRESS,
                CreationDate = DateTime.UtcNow
            };
            _context.ScheduledMails.Add(mail);
            await _context.SaveChangesAsync();
            return mail;
        }

        /// <summary>
        /// A welcome naming the user, with the link to the site.
        /// </summary>
        public MailContentDto CreateNewUserMailContent(Com.Brimedor.Domains.Entities.User user)
        {
            MailContentDto dto = CreateMailContent(user, NotificationType.USER_SIGN_UP, true);

            return dto;
        }

        private static string NameOf<T>(T obj)
            => new[] { "Title", "Name", "Fullname", "Firstname", "Email", "Content" }
                .Select(name => obj?.GetType().GetProperty(name)?.GetValue(obj)?.ToString())
                .FirstOrDefault(value => !string.IsNullOrEmpty(value));
    }
}
