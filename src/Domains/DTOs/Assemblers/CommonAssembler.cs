/*
 * Maps Document and Signalement entities to their DTOs, which the other assemblers reuse for
 * sources, attachments and Signalements lists. Each single mapper returns null for null, and the
 * list overloads wrap it in a deferred Select.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System.Collections.Generic;
using System.Linq;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class CommonAssembler
    {
        public static DocumentDto ToDocumentDto(this Document d)
        {
            if (d is null)
            {
                return null;
            }

            // Type is nullable here, so a document without a type gets a null Type string.
            return new DocumentDto
            {
                Id = d.Id,
                Name = d.Name,
                Path = d.Path,
                SourceUrl = d.SourceUrl,
                Type = d.Type?.ToString()
            };
        }

        public static IEnumerable<DocumentDto> ToDocumentDto(this IEnumerable<Document> j)
            => j?.Select(d => d.ToDocumentDto());

        public static SignalementDto ToSignalementDto(this Signalement s)
        {
            if (s is null)
            {
                return null;
            }

            // RaisonSignalement is passed on as null when unset, and Statut is converted with
            // ToString.
            return new SignalementDto
            {
                Id = s.Id,
                RaisonSignalement = s.RaisonSignalement?.ToString(),
                AutreRaison = s.AutreRaison,
                Statut = s.Statut.ToString()
            };
        }

        public static IEnumerable<SignalementDto> ToSignalementDto(this IEnumerable<Signalement> j)
            => j?.Select(s => s.ToSignalementDto());
    }
}
