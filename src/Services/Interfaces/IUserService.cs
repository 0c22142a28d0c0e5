/*
 * Declares user account operations: lookup or creation from an EncryptedData payload, lookup by
 * id, by address or as the caller, paging and counting, updates, deletion, login by mail and
 * password, setting and resetting passwords, OTP request and check, a numeric step update and a
 * voting toggle. Several results are nullable, and callers must handle null.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;

namespace Com.Brimedor.Services.Interfaces;

public interface IUserService
{
    public Task<UserConnected?> GetOrCreateUserByAddress(EncryptedData request);
    public Task<UserDto?> GetUserById(string userId);
    /// <summary>
    /// The caller's own user.
    /// </summary>
    public Task<UserDto> GetCurrentUser(UserIdentity user);
    /// <summary>
    /// The caller identity is nullable here, so the lookup can run with no identity.
    /// </summary>
    public Task<UserDto?> GetUserByAddress(UserIdentity? user, string userId);
    public Task<PaginationResult<UserDto>> GetAll(ListUserRequest request);
    /// <summary>
    /// DeleteUser targets any user by id, while DeleteMyAccount works only from the caller's
    /// identity.
    /// </summary>
    public Task<bool> DeleteUser(string userId);
    public Task<bool> UpdateUser(UserIdentity user, string userId, UpdateUserRequest request);

    public Task<UserConnected?> LoginByMailAndPassword(LoginRequest request);
    public Task<UserConnected?> CreateUserByMail(string mail);

    public Task<UserConnected?> SetPassword(SetPasswordRequest request);

    public Task<bool> GetOtpByMailAsync(MpcOtpRequest request);
    public Task<McpOtpCheckingResponse?> CheckOpt(MpcOtpChecking request);
    public Task<bool> UpdateUserStep(string id, int step);
    public Task<bool> ToggleVoting(string id);
    public Task<bool> RequestForResetPassword(string mail);
    public Task<bool> ResetPassword(SetPasswordRequest request);
    public Task<int> CountUsers(CountRequest request);

    public Task<bool> DeleteMyAccount(UserIdentity user);
}
