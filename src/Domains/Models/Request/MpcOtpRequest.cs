/*
 * Same shape as MpcOtpChecking without the OTP: a long seed and a user id, mapped for both
 * serializers.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Com.Brimedor.Domains.Models.Request;
public class MpcOtpRequest
{
    [JsonProperty("seed")]
    [JsonPropertyName("seed")]
    public long Seed { get; set; }

    [JsonProperty("user_id")]
    [JsonPropertyName("user_id")]
    public string User_id { get; set; }
}
