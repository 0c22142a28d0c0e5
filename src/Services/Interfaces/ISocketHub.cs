/*
 * Declares one member, OnError, which takes an error message string.
 */
namespace Com.Brimedor.Services.Interfaces;

public interface ISocketHub
{
    public Task OnError(string error);
}
