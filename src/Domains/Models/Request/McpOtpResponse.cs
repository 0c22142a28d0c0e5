/*
 * Holds one OTP string, mapped to the "otp" key for both JSON serializers.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Com.Brimedor.Domains.Models.Request;
public class McpOtpResponse
{
    [JsonProperty("otp")]
    [JsonPropertyName("otp")]
    public string Otp { get; set; }
}
