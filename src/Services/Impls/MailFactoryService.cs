using Microsoft.Extensions.Caching.Distributed;
using MimeKit;
using Com.Brimedor.Data;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Entities;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;

namespace Com.Brimedor.Services.Impls
{
    public class MailFactoryService : IMailFactoryService
    {        
        /// <summary>
        /// Completes at once without sending anything, so calling it any number of times has no
        /// effect.
        /// </summary>
        public async Task BulkSendMails() { }

        /// <summary>
        /// Reports success for every message, so callers can't tell a sent mail from an unsent one.
        /// </summary>
        private async Task<bool> SendMail(MimeMessage message)
        {            
            return true;
        }

        /// <summary>
        /// Reports success for every scheduled mail regardless of its contents.
        /// </summary>
        private async Task<bool> SendScheduleMail(Com.Brimedor.Entities.ScheduledMail mail)
        {   
            return true;
        }
    }
}
