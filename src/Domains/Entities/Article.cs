/*
 * Maps the article entity to the Articles table. Comments, annotations, followers, contributors,
 * notifications and documents each point at an article through an ArticleId. Each article has a
 * required owner User and an optional Theme. Two list properties, Resources and Formats, are
 * flattened into single comma-separated columns by value converters, so they get no tables of
 * their own. Configuration ends in OnModelUpdating from DateAction.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Com.Brimedor.Domains.Entities
{
    public class Article : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string Title { get; set; }
        public string? CoverImage { get; set; }
        public string? Description { get; set; }
        public string? TitleDraft { get; set; }
        public string? CoverImageDraft { get; set; }
        public string? DescriptionDraft { get; set; }
        public string? VideoUrl { get; set; }
        public string? AudioUrl { get; set; }
        public float FundingAmount { get; set; }
        public float FundingCollected { get; set; }

        public Status Status { get; set; }

        public virtual User Owner { get; set; }
        public string OwnerId { get; set; }

        public string? ProposalId { get; set; }
        public string? DescriptionProposition { get; set; }

        public string? TokenUri { get; set; }

        public long? TokenId { get; set; }

        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Comments, Contributors, Supporters and ArticleDocuments start as empty lists, so code
        /// can add to them on a new Article without a null check. The other collections stay null
        /// until EF loads them or the caller sets them.
        /// </summary>
        public ICollection<Comment> Comments { get; set; } = new List<Comment>();
        public ICollection<Follower> Followers { get; set; }
        public ICollection<Contributor> Contributors { get; set; } = new List<Contributor>();
        public ICollection<Supporter> Supporters { get; set; } = new List<Supporter>();
        public ICollection<Notification> Notifications { get; set; }
        public ICollection<Annotation> Annotations { get; set; }

        public long? ThemeId { get; set; }
        public virtual Theme Theme { get; set; }

        public Regime? Regime { get; set; }
        public bool IsFundingRequest { get; set; }
        public bool RemindVotingSent { get; set; }

        public List<Format> Formats { get; set; }
        public string? OtherFormat { get; set; }

        public List<string>? Resources { get; set; }
        public string? OtherResource { get; set; }

        public ICollection<Document> ArticleDocuments { get; set; } = new List<Document>();

        public ICollection<Vote> Votes { get; set; }

        public Article() {}

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Article>(entity =>
            {
                entity.ToTable("Articles");

                // ProposalId and DescriptionProposition are nullable in C#, but IsRequired makes
                // their columns NOT NULL, so an article cannot be saved without them.
                entity.Property(e => e.ProposalId).IsRequired();

                entity.Property(e => e.DescriptionProposition)
                    .IsRequired()
                    .HasColumnType("text");

                entity.Property(e => e.Title).IsRequired();

                entity.Property(e => e.CoverImage);

                entity.Property(e => e.Description)
                    .IsRequired()
                    .HasColumnType("text");

                entity.Property(e => e.TitleDraft);

                entity.Property(e => e.CoverImageDraft);

                entity.Property(e => e.DescriptionDraft).HasColumnType("text");
                // Resources is stored as one comma-joined string, so ["a", "b"] becomes "a,b".
                // Reading splits on commas and drops empty pieces, so "a,,b" comes back as ["a",
                // "b"] and an empty string comes back as an empty list. An entry that itself
                // contains a comma returns as two entries.
                entity.Property(e => e.Resources).HasConversion(
                    v => string.Join(",", v),
                    v => new List<string>(v.Split(",", StringSplitOptions.RemoveEmptyEntries))
                );
                // Formats are stored by their enum names, for example "Print,Web". On reading,
                // each name goes through Enum.Parse, so a stored name that is no longer a Format
                // member throws. The ValueComparer compares the lists element by element in order
                // against a copy taken on loading, which lets in-place edits to the list be detected
                // as changes.
                entity.Property(e => e.Formats).HasConversion(
                    v => string.Join(",", v),
                    v => new List<Format>(v.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(e => (Format)Enum.Parse(typeof(Format), e))),
                    new ValueComparer<List<Format>>((c1, c2) => c1.SequenceEqual(c2), c => c.Aggregate(0, (a, v) => HashCode.Combine(a, v)), c => c.ToList())
                );
                // OwnerId is a non-nullable string, so the Owner link is required. ThemeId is a
                // long?, so an article may have no Theme.
                entity.Property(u => u.OwnerId).HasColumnType("varchar(80)");

                entity.HasOne(d => d.Owner)
                    .WithMany(p => p.Articles)
                    .HasForeignKey(d => d.OwnerId);

                entity.HasOne(d => d.Theme)
                    .WithMany(p => p.Articles)
                    .HasForeignKey(d => d.ThemeId);
            });

            OnModelUpdating(modelBuilder);
        }
    }
}
