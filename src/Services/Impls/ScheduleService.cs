using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MimeKit;
using Newtonsoft;
using NCrontab;

using Com.Brimedor.Data;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Models;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Utilities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Queries;
using Microsoft.Extensions.Caching.Distributed;
using Com.Brimedor.Domains.Models.Request;

namespace Com.Brimedor.Services.Impls
{
    public class ScheduleService : BackgroundService
    {
        /// <summary>
        /// Returns as soon as it starts, so this hosted service runs no scheduled work and ends at
        /// once.
        /// </summary>
        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {

        }
    }
}
