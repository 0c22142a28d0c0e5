/*
 * Holds ArticleService's dependencies and the notifying helpers the rest of the class calls.
 * NotifyUsers drops null users, queues one mail for each user with an email, saves every
 * notification row in one batch and then pushes the content on the users' sockets. ConnectionsOf
 * reads the singleton socket map under its lock and returns a copy, so the sends never run while
 * the lock is held.
 */
using com.brimedor.Models;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Services.Impls
{
    /// <summary>
    /// What ArticleService works with, and how it tells users: a queued mail, a notification row and
    /// a push on their open sockets.
    /// </summary>
    public partial class ArticleService
    {
        private readonly BrimedorContext _context;
        private readonly IUserService _userService;
        private readonly IMailingService _mailingService;
        private readonly INotificationService _notificationService;
        private readonly IHubContext<SocketHub> _notificationHubContext;
        private readonly SocketService _socketService;
        /// <summary>
        /// IOptionsMonitor gives the current settings at each read, unlike the IOptions value that
        /// PublicationDomain keeps.
        /// </summary>
        private readonly IOptionsMonitor<AppSettings> _options;
        private readonly PublicationDomain _publicationDomain;

        public ArticleService(BrimedorContext context, IUserService userService, IMailingService mailingService,
            INotificationService notificationService, IHubContext<SocketHub> notificationHubContext, SocketService socketService,
            IOptionsMonitor<AppSettings> options, PublicationDomain publicationDomain)
        {
            _context = context;
            _userService = userService;
            _mailingService = mailingService;
            _notificationService = notificationService;
            _notificationHubContext = notificationHubContext;
            _socketService = socketService;
            _options = options;
            _publicationDomain = publicationDomain;
        }

        /// <summary>
        /// The message for the rule that users cannot react to their own comment.
        /// </summary>
        private static string RuleYouCantLikeError() => "Vous ne pouvez pas réagir à votre propre commentaire";

        /// <summary>
        /// The mail carries mailContent when given, else content.
        /// </summary>
        private async Task NotifyUsers(IEnumerable<User> users, string subject, string content, long? articleId,
            NotificationCategory category, string socketEvent, string mailContent = null)
        {
            // Null users are dropped; users without an email still get a notification row and a
            // push.
            var receivers = users.Where(t => t != null).ToList();
            foreach (var receiver in receivers.Where(t => !string.IsNullOrEmpty(t.Email)))
            {
                await _mailingService.InsertNewMail(new ScheduledMailCreateRequest
                {
                    Subject = subject,
                    Content = mailContent ?? content,
                    EmailReceivers = receiver.Email,
                    Language = Constants.DEFAULT_LANGUAGE
                });
            }
            // All rows go in one SaveRange call, each with the shared subject, content, category
            // and article.
            await _notificationService.SaveRange(receivers.Select(t => new CreateNotificationRequest
            {
                Subject = subject,
                Content = content,
                Category = category,
                ArticleId = articleId,
                ReceiverId = t.UserId
            }).ToList());
            // Every connection is checked against every receiver, and a user with several
            // connections gets the push on each.
            foreach (var key in ConnectionsOf(t => receivers.Any(r => r.UserId == t)))
                await _notificationHubContext.Clients.Client(key).SendAsync(socketEvent, content);
        }

        /// <summary>
        /// The open socket connections of the users the predicate picks by id.
        /// </summary>
        private List<string> ConnectionsOf(Func<string, bool> isReceiver)
        {
            // The map is shared and changed by other requests, so it is read under its lock;
            // ToList copies the keys so the caller sends outside the lock.
            lock (_socketService.Sockets) return _socketService.Sockets.Where(t => isReceiver(t.Value)).Select(t => t.Key).ToList();
        }
    }
}
