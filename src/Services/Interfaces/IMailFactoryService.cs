/*
 * Declares one parameterless bulk mail send that returns no result.
 */
namespace Com.Brimedor.Services.Interfaces;
public interface IMailFactoryService
{
    public Task BulkSendMails();    
}
