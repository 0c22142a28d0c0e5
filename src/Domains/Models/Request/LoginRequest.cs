/*
 * Carries email and password, both Required, read by Newtonsoft.Json under the lowercase keys.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Com.Brimedor.Domains.Models.Request;

public class LoginRequest
{ 
    [Required]
    [JsonProperty("email")]
    public string Email { get; set; }

    [Required]
    [JsonProperty("password")]
    public string Password { get; set; }
}
