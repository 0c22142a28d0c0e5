/*
 * A theme entity: a keyed name that groups the articles filed under it.
 */
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Entities
{
    public class Theme
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public ICollection<Article> Articles { get; set; }
    }
}
