/*
 * Carries one payment intent identifier, made mandatory by Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Models.Request;

public class FinanceRequest
{
    [Required]
    public string PaymentIntentId { get; set; }
}
