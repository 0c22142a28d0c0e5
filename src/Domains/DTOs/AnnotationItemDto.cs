using System.Collections.Generic;

namespace Com.Brimedor.Domains.Dtos
{
    public record AnnotationItemDto : DateActionDto
    {
        public long Id { get; init; }
        public string Content { get; init; }
        public string Status { get; init; } //accepté/erroné
        public int NbLike { get; init; }
        public int NbDislike { get; init; }
        /// <summary>
        /// Settable after creation, unlike most properties; null means no user context, false can
        /// only mean a dislike; null also means no interaction.
        /// </summary>
        public bool? IsLikedOrDisliked { get; set; }

        public UserLightDto User { get; init; }

        /// <summary>
        /// Settable after creation; the mapper leaves it null when the documents were not loaded.
        /// </summary>
        public List<Com.Brimedor.Domains.DTOs.DocumentDto> Sources { get; set; }

        public List<Com.Brimedor.Domains.DTOs.SignalementDto> Signalements { get; init; }
    }
}
