using com.brimedor.Models;
using Com.Brimedor.Entities;
using Microsoft.Extensions.Options;

namespace Com.Brimedor.Domains;

/// <summary>
/// The article work that ArticleService hands on: creating, listing, updating and funding
/// articles, contributions, reports and notifications, and the file uploads.
/// </summary>
public partial class PublicationDomain
{
    private readonly BrimedorContext _context;
    private readonly AppSettings _settings;

    public PublicationDomain(BrimedorContext context, IOptions<AppSettings> options)
    {
        _context = context;
        _settings = options.Value;
    }
}
