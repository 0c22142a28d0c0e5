/*
 * Declares mail building and scheduling: InsertNewMail stores a ScheduledMail from a request. The
 * Create members build mail or notification content from an object and a NotificationType, from an
 * OTP, or for a new User.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Com.Brimedor.Models.Request;

namespace Com.Brimedor.Services.Interfaces;

public interface IMailingService
{
    public  Task<ScheduledMail> InsertNewMail(ScheduledMailCreateRequest request);

    public MailContentDto CreateMailContent<T>(T obj, NotificationType notificationType, bool withCta);
    
    public NotifContentDto CreateNotifContent<T>(T obj, NotificationType notificationType);

    public MailContentDto CreateOtpContent(string otp);
    
    public MailContentDto CreateNewUserMailContent(User user);
}
