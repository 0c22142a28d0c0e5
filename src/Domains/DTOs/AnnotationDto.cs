/*
 * Carries one annotation to API clients: its text, creator and item list, with dates from
 * DateActionDto. AnnotationAssembler.ToAnnotationDto builds it from the Annotation entity.
 */
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System.Collections.Generic;

namespace Com.Brimedor.Domains.Dtos
{
    public record AnnotationDto : DateActionDto
    {
        public long Id { get; init; }
        public string AnnotationId { get; init; }
        public string Text { get; init; }
        public bool IsHighlighted { get; init; }

        public List<AnnotationItemDto> AnnotationItems { get; init; }

        public UserLightDto Creator { get; init; }
    }
}
