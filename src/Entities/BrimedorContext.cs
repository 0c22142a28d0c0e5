/*
 * EF Core context that exposes one DbSet for each stored entity. When EF builds the model, it
 * passes the shared ModelBuilder to a static OnModelCreating on each entity class, so each
 * entity's table mapping sits next to the entity. The provider and connection reach it only
 * through the injected options.
 */
using Microsoft.EntityFrameworkCore;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Entities;
public class BrimedorContext : DbContext {
    /// <summary>
    /// The DbContext base constructor assigns these DbSet properties, so null! only silences
    /// nullable warnings and is never the runtime value.
    /// </summary>
    public DbSet<ScheduledMail> ScheduledMails { get; set; } = null!;
    public DbSet<User> Users { get; set; } = null!;
    public DbSet<Theme> Themes { get; set; } = null!;
    public DbSet<Article> Articles { get; set; } = null!;
    public DbSet<Comment> Comments { get; set; } = null!;
    public DbSet<Follower> Followers { get; set; } = null!;
    public DbSet<Contributor> Contributors { get; set; } = null!;
    public DbSet<Document> Documents { get; set; } = null!;
    public DbSet<Supporter> Supporters { get; set; } = null!;
    public DbSet<Notification> Notifications { get; set; } = null!;
    public DbSet<Annotation> Annotations { get; set; } = null!;
    public DbSet<AnnotationItem> AnnotationItems { get; set; } = null!;
    public DbSet<Signalement> Signalements { get; set; } = null!;
    public DbSet<LikeCommentaire> LikeCommentaires { get; set; } = null!;
    public DbSet<LikeAnnotationItem> LikeAnnotationItems { get; set; } = null!;
    public DbSet<Vote> Votes { get; set; } = null!;
    public DbSet<Resource> Resources { get; set; } = null!;
    public DbSet<PasswordResetToken> PasswordResetTokens { get; set; } = null!;

    /// <summary>
    /// All configuration, including the provider and connection string, comes in through options;
    /// this constructor adds nothing of its own.
    /// </summary>
    public BrimedorContext(DbContextOptions<BrimedorContext> options) : base(options) {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder) {
        // The base call runs first, then each entity adds its own configuration in this order;
        // where two calls configure the same property, the later one wins.
        base.OnModelCreating(modelBuilder);
        ScheduledMail.OnModelCreating(modelBuilder);
        User.OnModelCreating(modelBuilder);
        Article.OnModelCreating(modelBuilder);
        Comment.OnModelCreating(modelBuilder);
        Follower.OnModelCreating(modelBuilder);
        Contributor.OnModelCreating(modelBuilder);
        Document.OnModelCreating(modelBuilder);
        Supporter.OnModelCreating(modelBuilder);
        Notification.OnModelCreating(modelBuilder);
        Annotation.OnModelCreating(modelBuilder);
        AnnotationItem.OnModelCreating(modelBuilder);
        Signalement.OnModelCreating(modelBuilder);
        LikeCommentaire.OnModelCreating(modelBuilder);
        LikeAnnotationItem.OnModelCreating(modelBuilder);
        Vote.OnModelCreating(modelBuilder);
        Resource.OnModelCreating(modelBuilder);
        PasswordResetToken.OnModelCreating(modelBuilder);
    }
}
