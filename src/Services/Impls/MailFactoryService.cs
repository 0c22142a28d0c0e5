/*
 * Sends the stored scheduled mails that are due over SMTP and records each outcome on the mail's
 * row. BulkSendMails picks the due mails and builds and sends each one through SendScheduleMail
 * and SendMail, then updates the attempt count and status. A failed mail does not stop the batch:
 * SendScheduleMail turns any exception into false and stores its message, and the mail is retried
 * on a later run until its attempts run out.
 */
using Microsoft.Extensions.Caching.Distributed;
using MimeKit;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using com.brimedor.Models;
using Com.Brimedor.Infrastructure;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Services.Impls
{
    public class MailFactoryService : IMailFactoryService
    {        
        private readonly BrimedorContext _context;
        private readonly AppSettings _settings;

        public MailFactoryService(BrimedorContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _settings = options.Value;
        }

        /// <summary>
        /// Sends the mails due and still in progress, one every DEFAULT_SENDING_MAIL_DELAY seconds; a
        /// mail is SENT, or FAILED at its third unsuccessful attempt.
        /// </summary>
        public async Task BulkSendMails()
        {
            // Mails already SENT or FAILED are left out, and the mail with the oldest due date
            // goes first.
            var mails = await _context.ScheduledMails
                .Where(m => m.Status == MailStatus.INPROGRESS && m.ScheduledSendDate <= DateTime.UtcNow)
                .OrderBy(m => m.ScheduledSendDate)
                .ToListAsync();

            foreach (var mail in mails)
            {
                // The pause falls between sends, never before the first one.
                if (mail != mails.First()) await Task.Delay(TimeSpan.FromSeconds(Constants.DEFAULT_SENDING_MAIL_DELAY));

                // Counting before the send means a mail at 2 attempts that fails again reaches 3
                // and becomes FAILED. A mail still below 3 stays INPROGRESS for the next run.
                mail.NumberOfAttempts++;
                if (await SendScheduleMail(mail)) mail.Status = MailStatus.SENT;
                else if (mail.NumberOfAttempts >= 3) mail.Status = MailStatus.FAILED;
                // Saving after each mail keeps the attempts, status and Log of the mails already
                // handled, even when the batch stops part way.
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Throws when the SMTP server can't be reached or refuses the message.
        /// </summary>
        private async Task<bool> SendMail(MimeMessage message)
        {            
            // A new connection is opened and closed for every message.
            using var client = new SmtpClient();
            await client.ConnectAsync(_settings.SmtpHost, _settings.SmtpPort, SecureSocketOptions.None);
            await client.SendAsync(message);
            await client.DisconnectAsync(true);
            return true;
        }

        /// <summary>
        /// False when the mail couldn't be sent, with the error written in its Log.
        /// </summary>
        private async Task<bool> SendScheduleMail(Com.Brimedor.Entities.ScheduledMail mail)
        {   
            try
            {
                var message = new MimeMessage();
                message.From.Add(new MailboxAddress(mail.NameSender ?? Constants.DEFAULT_NAMESENDER, mail.EmailSender ?? _settings.SmtpSender));
                message.To.AddRange(mail.EmailReceivers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(MailboxAddress.Parse));
                message.Subject = mail.Subject;
                message.Body = new BodyBuilder { HtmlBody = mail.Content }.ToMessageBody();
                return await SendMail(message);
            }
            catch (Exception e)
            {
                // Only the latest error is kept, because each failed attempt overwrites the Log.
                mail.Log = e.Message;
                return false;
            }
        }
    }
}
