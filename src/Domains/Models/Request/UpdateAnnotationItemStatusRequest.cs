/*
 * Carries a new status as a string, which EnumValuesValidation checks against the Status enum.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class UpdateAnnotationItemStatusRequest
{
    [EnumValuesValidation(typeof(Status))]
    public string Status { get; set; } = null!;
}
