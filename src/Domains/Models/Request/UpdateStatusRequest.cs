/*
 * Carries a status string, which EnumValuesValidation checks against the names of the Status enum.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class UpdateStatusRequest
{
    [EnumValuesValidation(typeof(Status))]
    public string Status { get; set; } = null!;
}
