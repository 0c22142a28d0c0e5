/*
 * Carries OAuth login data that Newtonsoft.Json reads from camelCase keys. Only Address is
 * Required; the strings marked nullable, among them AppState, Name, ProfileImage and the three
 * tokens, may be absent, while the others carry no validation attribute either.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Com.Brimedor.Domains.Models.Request;

public class OAuthRequest
{
    [Required]
    [JsonProperty("address")]
    public string Address { get; set; }

    [JsonProperty("appState")]
    public string? AppState { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("aggregateVerifier")]
    public string AggregateVerifier { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("profileImage")]
    public string? ProfileImage { get; set; }

    [JsonProperty("typeOfLogin")]
    public string TypeOfLogin { get; set; }

    [JsonProperty("verifier")]
    public string Verifier { get; set; }

    [JsonProperty("verifierId")]
    public string VerifierId { get; set; }

    [JsonProperty("dappShare")]
    public string DappShare { get; set; }
    
    [JsonProperty("oAuthIdToken")]
    public string? OAuthIdToken { get; set; }
    
    [JsonProperty("oAuthAccessToken")]
    public string? OAuthAccessToken { get; set; }
    
    /// <summary>
    /// IsMfaEnabled is a plain bool, so a missing key leaves it false.
    /// </summary>
    [JsonProperty("isMfaEnabled")]
    public bool IsMfaEnabled { get; set; }
    
    [JsonProperty("idToken")]
    public string? IdToken { get; set; }
    
    /// <summary>
    /// The two child name fields are nullable and optional, unlike the Required Address.
    /// </summary>
    [JsonProperty("childFirstname")] 
    public string? ChildFirstname { get; set; }

    [JsonProperty("childLastname")] 
    public string? ChildLastname { get; set; } 
}
