/*
 * Starts the web API: binds settings, registers the PostgreSQL context and the services, and sets
 * JWT bearer authentication with the shared secret. Before serving, it creates the schema and
 * folders and configures FFmpeg, then orders the pipeline: stored uploads, response wrapper,
 * authentication, controllers, and the socket hub at /socket.
 */
using System.Text;
using AutoWrapper;
using com.brimedor.Models;
using Com.Brimedor.Domains;
using Com.Brimedor.Entities;
using Com.Brimedor.Ffmpeg;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Repositories;
using Com.Brimedor.Services.Impls;
using Com.Brimedor.Services.Interfaces;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;

// Keeps Npgsql's legacy mapping of DateTime to timestamp columns; it is set before any database
// use.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
var settingsSection = builder.Configuration.GetSection(nameof(AppSettings));
// Settings are read here directly because the JWT setup below needs Secret before the container is
// built; a missing section makes that line throw.
var settings = settingsSection.Get<AppSettings>();

builder.Services.Configure<AppSettings>(settingsSection);
builder.Services.AddDbContext<BrimedorContext>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("Default")));

builder.Services.AddScoped<ICommonService, CommonService>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IMailingService, MailingService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
builder.Services.AddScoped<IMailFactoryService, MailFactoryService>();
builder.Services.AddHostedService<ScheduleService>();
builder.Services.AddScoped<PublicationDomain>();
builder.Services.AddScoped<IArticleService, ArticleService>();
builder.Services.AddScoped<ArticleRepository>();
builder.Services.AddScoped<AnnotationRepository>();
builder.Services.AddScoped<AnnotationItemRepository>();
builder.Services.AddScoped<IAnnotationService, AnnotationService>();
// A single socket map is shared by all scoped services, which is why they lock it.
builder.Services.AddSingleton<SocketService>();

builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings.Secret))
        };
        options.Events = new JwtBearerEvents
        {
            // Socket clients send their token in the query string.
            OnMessageReceived = context =>
            {
                // Only socket requests read the token from the query; all other requests use the
                // Authorization header.
                if (context.HttpContext.Request.Path.StartsWithSegments("/socket"))
                    context.Token = context.Request.Query["access_token"];
                return Task.CompletedTask;
            }
        };
    });
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddSignalR();

var app = builder.Build();

// EnsureCreated makes the schema only when the database has none and applies no migrations.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<BrimedorContext>().Database.EnsureCreated();
Directory.CreateDirectory("/home/site/tmp");
FFmpegConfigurator.Configure();
Directory.CreateDirectory(Constants.DOCUMENT_FOLDER);

// Stored uploads (documents, HLS playlists and segments) open under PublicUrl, unwrapped.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.GetFullPath(Constants.DOCUMENT_FOLDER)),
    RequestPath = "/" + Constants.DOCUMENT_FOLDER,
    ContentTypeProvider = new FileExtensionContentTypeProvider
    {
        Mappings = { [".m3u8"] = "application/vnd.apple.mpegurl", [".ts"] = "video/mp2t" }
    }
});
// The wrapper comes before authentication, so authentication failures are wrapped too; static
// files come earlier and stay unwrapped.
app.UseApiResponseAndExceptionWrapper<WrapperResponse>();
app.UseAuthentication();
app.MapControllers();
app.MapHub<SocketHub>("/socket");

app.Run();

public partial class Program;
