namespace Com.Brimedor.Domains.Models.Request;

/// <summary>
/// A committee vote; a rejection carries its comment.
/// </summary>
public class VoteRequest
{
    public bool Aproved { get; set; }
    public string Comment { get; set; }
}
