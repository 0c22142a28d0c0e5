/*
 * Runs three recurring jobs in the background on cron expressions read from the settings: the mail
 * sending batch and two article service jobs. ExecuteAsync checks once a second which schedules
 * have an occurrence between the previous check and now. It runs those jobs one after another.
 * Each run resolves its service from a fresh scope, so it gets its own scoped instances.
 */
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

using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models;
using Com.Brimedor.Models;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Domains.Enums;
using Microsoft.Extensions.Caching.Distributed;
using Com.Brimedor.Domains.Models.Request;
using com.brimedor.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Services.Impls
{
    public class ScheduleService : BackgroundService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly AppSettings _settings;
        private readonly ILogger<ScheduleService> _logger;

        public ScheduleService(IServiceScopeFactory scopeFactory, IOptions<AppSettings> options, ILogger<ScheduleService> logger)
        {
            _scopeFactory = scopeFactory;
            _settings = options.Value;
            _logger = logger;
        }

        /// <summary>
        /// Until stopped, runs each job, in a scope of its own, when its cron expression falls due
        /// (five fields, or six with seconds first).
        /// </summary>
        protected async override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var jobs = new List<(CrontabSchedule Schedule, Func<IServiceProvider, Task> Run)>
            {
                (Parse(_settings.MailCron), services => services.GetRequiredService<IMailFactoryService>().BulkSendMails()),
                (Parse(_settings.StatusCron), services => services.GetRequiredService<IArticleService>().UpdateProjectStatusAfter7Days()),
                (Parse(_settings.ReminderCron), services => services.GetRequiredService<IArticleService>().CreateVotingReminderNotification())
            };
            // Starting from the start time means occurrences before the service started are never
            // run.
            var last = DateTime.UtcNow;

            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
                var now = DateTime.UtcNow;
                // A job is due when its next occurrence after last is at or before now. With last
                // at 10:04:59.5 and now at 10:05:00.5, a job set for every fifth minute runs once.
                // Several occurrences missed during a long run still trigger only one run.
                foreach (var job in jobs.Where(j => j.Schedule.GetNextOccurrence(last) <= now))
                {
                    // The scope and the services it created are disposed when this iteration ends.
                    using var scope = _scopeFactory.CreateScope();
                    try
                    {
                        await job.Run(scope.ServiceProvider);
                    }
                    catch (Exception e)
                    {
                        // The error is logged, and the loop goes on with the other jobs and later
                        // ticks.
                        _logger.LogError(e, "Scheduled job failed");
                    }
                }
                last = now;
            }
        }

        private static CrontabSchedule Parse(string expression) => CrontabSchedule.Parse(expression,
            new CrontabSchedule.ParseOptions { IncludingSeconds = expression.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length == 6 });
    }
}
