/*
 * Pairs a token with a new password; both are Required and read under lowercase JSON keys.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Models.Request;

public class SetPasswordRequest
{
    [Required]
    [JsonProperty("token")]
    public string Token { get; set; }

    [Required]
    [JsonProperty("password")]
    public string Password { get; set; }
}
