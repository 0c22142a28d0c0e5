/*
 * Carries a seed, user id and OTP under snake_case keys for both JSON serializers; Seed is a
 * 64-bit long.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Com.Brimedor.Domains.Models.Request;
public class MpcOtpChecking
{
    [JsonProperty("seed")]
    [JsonPropertyName("seed")]
    public long Seed { get; set; }

    [JsonProperty("user_id")]
    [JsonPropertyName("user_id")]
    public string User_id { get; set; }

    [JsonProperty("otp")]
    [JsonPropertyName("otp")]
    public string Otp { get; set; }
}
