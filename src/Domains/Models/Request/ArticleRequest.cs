/*
 * Carries the fields of an article or funding proposal as a client sends them: cover image, text,
 * funding amounts, formats, resources, attached documents and sources, and token data. Regime and
 * Formats are strings tied to their enums through EnumValuesValidation rather than typed as enums.
 */
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models.Request;

public class ArticleRequest
{
    public string CoverBase64 { get; set; }

    public string Description { get; set; }
    
    /// <summary>
    /// Both funding amounts are float, so fractional values carry single-precision rounding.
    /// </summary>
    public float FundingAmount { get; set; }
    
    public float FundingCollected { get; set; }

    public List<string> ContributorIds { get; set; }

    public string Title { get; set; }

    public long? ThemeId { get; set; }


    [EnumValuesValidation(typeof(Regime))]
    public string Regime { get; set; }

    public bool IsFundingRequest { get; set; }
    
    [EnumValuesValidation(typeof(Format))]
    public List<string> Formats { get; set; }

    public string OtherFormat { get; set; }

    public List<string> Resources { get; set; }

    public string OtherResource { get; set; }

    public List<DocumentRequest> Documents { get; set; } 

    public List<DocumentRequest> Sources { get; set; } 
    public string ProposalId { get; set; }
    public string DescriptionProposition { get; set; }
    public string TokenUri { get; set; }
    public long? TokenId { get; set; }
    public string VideoUrl { get; set; }
    public string AudioUrl { get; set; }
    
    public DateTime? StartDate { get; set; }
}
