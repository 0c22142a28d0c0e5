/*
 * Holds a reason name tied to the ReportingReason enum through EnumValuesValidation, plus a
 * separate AutreRaison string.
 */
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models.Request;

public class SignalementRequest
{
    [EnumValuesValidation(typeof(ReportingReason))]
    public string Raison { get; set; }
    
    public string AutreRaison { get; set; }
}
