/*
 * Carries one Required email, read under the lowercase "email" key.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Models.Request;

public class RequestForResetPasswordRequest
{
    [Required]
    [JsonProperty("email")]
    public string Email { get; set; }
}
