namespace Com.Brimedor.Domains.Models.Request;

/// <summary>
/// Comment has no setter, so deserializers cannot fill it from JSON.
/// </summary>
public class VoteRequest
{
    public bool Aproved { get; set; }
    public string Comment { get; }
}
