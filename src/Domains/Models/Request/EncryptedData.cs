/*
 * Pairs an Iv with a Token; Required makes both mandatory.
 */
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Models.Request;

public class EncryptedData
{
    [Required]
    public string Iv { get; set; }

    [Required]
    public string Token { get; set; }
}
