/*
 * Adds nothing to SignalementRequest; it only gives creation its own type.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class CreateSignalementRequest : SignalementRequest
{
}
