/*
 * Holds a hashed user id and a public key; each property names its snake_case key for both
 * Newtonsoft.Json and System.Text.Json.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Com.Brimedor.Domains.Models.Request;
public class McpOtpCheckingResponse
{
    [JsonProperty("hashed_user_id")]
    [JsonPropertyName("hashed_user_id")]
    public string HashedUserId { get; set; }

    [JsonProperty("public_key")]
    [JsonPropertyName("public_key")]
    public string PublicKey { get; set; }
}
