/*
 * Manages user accounts: lookups, paged listing and counting, profile edits, soft deletion, and
 * the login, signup and password flows that return a JWT. Deletion only stamps DeletedAt, and
 * almost every read filters on DeletedAt == null, so a deleted user vanishes from lookups while
 * its row remains. Passwords are stored only as PasswordHashing output. The set and reset flows
 * first resolve a reset token to a user id. OTP creation and checking go to an external service
 * through PostMpc, and outgoing mail is built by the mailing service.
 */
using Com.Brimedor.Controllers;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Utils;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Stripe;
using User = Com.Brimedor.Domains.Entities.User;


namespace Com.Brimedor.Services.Impls;

public partial class UserService : IUserService
{
    /// <summary>
    /// Matches on UserId, not on any address column; a missing or soft-deleted user raises a
    /// bad-request exception instead of returning null.
    /// </summary>
    public async Task<UserDto> GetUserById(string address)
    {
        var userDb = await db.Set<User>()
            .AsNoTracking()
            .SingleOrDefaultAsync(u => u.UserId == address && u.DeletedAt == null);

        if (userDb == null) throw new BadHttpRequestException("User not found");

        return userDb.ToUserDto();
    }

    /// <summary>
    /// Same lookup and the same not-found rule as GetUserById.
    /// </summary>
    public async Task<UserDto> GetUserByAddress(UserIdentity usr, string address)
    {
         var userDb = await db.Set<User>()
             .AsNoTracking()
             .SingleOrDefaultAsync(u => u.UserId == address && u.DeletedAt == null);

        if (userDb == null) throw new BadHttpRequestException("User not found");

        return userDb.ToUserDto();
    }



    /// <summary>
    /// Decrypts the request into OAuth data, then finds the user by address. A soft-deleted match
    /// is rejected. A missing user is created with role USER and saved before the token is built.
    /// </summary>
    public async Task<UserConnected> GetOrCreateUserByAddress(EncryptedData request)
    {
        var oAuth = _encryptionUtility.Decrypt<OAuthRequest>(request);
        var user = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == oAuth.Address);

        // With no user found, user?.DeletedAt is null, so this check passes and control reaches
        // the creation branch.
        if (user?.DeletedAt != null) throw new BadHttpRequestException("User not found");

        if (user == null)
        {
            user = new User { UserId = oAuth.Address, Email = oAuth.Email, Firstname = oAuth.Name, Avatar = oAuth.ProfileImage, Role = Role.USER };
            db.Users.Add(user);
            await db.SaveChangesAsync();
        }

        var userConnected = user.ToUserConnectedDto() with
        {
            Token = GetJwt(user)
        };
        return userConnected;
    }

    public async Task<PaginationResult<UserDto>> GetAll(ListUserRequest request)
    {
        var query = db.Set<User>()
             .AsNoTracking()
             .AsSplitQuery()
             .Where(u => u.DeletedAt == null);

        query = query.FilterByRole(request.Role);
        if (request.PorteurProjetOnly)
            query = query.Where(u => u.Articles.Any());
        // Case-insensitive pattern match on first name, last name or email; the search text sits
        // between % wildcards, so any % or _ it contains also acts as a wildcard.
        if (!string.IsNullOrEmpty(request.Search))
            query = query.Where(u => EF.Functions.ILike(u.Firstname, $"%{request.Search}%") || EF.Functions.ILike(u.Lastname, $"%{request.Search}%") || EF.Functions.ILike(u.Email, $"%{request.Search}%"));
        // Counted before paging so the totals cover every match: 45 users with page size 20 give
        // (45 + 19) / 20 = 3 pages.
        int itemsCount = await query.CountAsync();
        // A zero or negative page size falls back to the default constant.
        var pageSize = request.PageSize > 0 ? request.PageSize : Constants.DEFAULT_PAGE_SIZE;

        query = query.OrderBy(u => u.CreatedAt)
                     .ApplyPaging(request.Page, pageSize);

        // A page with no rows, such as one past the last page, raises a bad-request exception
        // instead of returning an empty result.
        if (await query.CountAsync() == 0) throw new BadHttpRequestException("No users Found Found");

        var users = await query
            .Select(u => u.ToUserDto())
            .ToListAsync();

        if (users.Count == 0) throw new BadHttpRequestException("No Users Found");
        return new PaginationResult<UserDto>
        {
            Rows = users,
            CurrentPage = Math.Max(request.Page, 1),
            PageSize = pageSize,
            PageCount = (itemsCount + pageSize - 1) / pageSize,
            RowCount = users.Count,
            TotalRowCount = itemsCount
        };
    }

    /// <summary>
    /// Soft delete with no DeletedAt filter, so deleting an already deleted user stamps a new time.
    /// </summary>
    public async Task<bool> DeleteUser(string userId)
    {

       
        var user = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == userId );
        if (user == null) throw new BadHttpRequestException("User not Found");

        user.DeletedAt = DateTime.UtcNow;
        db.Update(user);
        await db.SaveChangesAsync();

        return true;
    }

    /// <summary>
    /// Overwrites every profile field from the request. Null names become empty strings, a null
    /// email keeps the current one, and other null fields clear the stored value.
    /// </summary>
    public async Task<bool> UpdateUser(UserIdentity user, string address, UpdateUserRequest request)
    {
         
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == address && u.DeletedAt == null);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.Firstname = request.Firstname ?? "";
        userDb.Lastname = request.Lastname ?? "";
        userDb.Title = request.Title;
        userDb.Biography = request.Biography;
        userDb.Bibliography = request.Bibliography;
        userDb.TrainingSchool = request.TrainingSchool;
        userDb.Organisation = request.Organisation;
        userDb.PhoneNumber = request.PhoneNumber;
        userDb.Email = request.Email ?? userDb.Email;
        userDb.City = request.City;
        userDb.Country = request.Country;
        userDb.Department = request.Department;
        userDb.Avatar = request.AvatarBase64;
        // The role changes only when the caller is SUPERADMIN, and Enum.Parse throws on a name
        // that isn't a Role value.
        if (request.Role != null && user.Role == Role.SUPERADMIN) userDb.Role = Enum.Parse<Role>(request.Role);
        // The password is rehashed only when a non-empty one is supplied; otherwise the stored
        // hash stays.
        if (!string.IsNullOrEmpty(request.Password)) userDb.Password = PasswordHashing.HashPassword(request.Password);

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Stores the step number exactly as given, with no range check.
    /// </summary>
    public async Task<bool> UpdateUserStep(string id, int step)
    {
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == id && u.DeletedAt == null);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.Step = step;

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }


    /// <summary>
    /// Flips the flag, so two calls restore the original value.
    /// </summary>
    public async Task<bool> ToggleVoting(string id)
    {
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == id && u.DeletedAt == null);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.VoteEnabled = !userDb.VoteEnabled;

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Looks up the email among live users; SingleOrDefault throws if two live users share it.
    /// </summary>
    public async Task<UserConnected> LoginByMailAndPassword(LoginRequest request)
    {

        var user = await db.Set<User>()
            .AsSplitQuery()
            .Where(u => u.DeletedAt == null)
            .SingleOrDefaultAsync(u => u.Email == request.Email);

            
        // An unknown email and a wrong password give the same message.
        if (user == null || !PasswordHashing.VerifyPassword(request.Password, user.Password!)) throw new BadHttpRequestException("User not found !");

        var userConnected = user.ToUserConnectedDto() with
        {
            Token = GetJwt(user)
        };

        return userConnected;

    }

    /// <summary>
    /// Creates a user with a random GUID id, blank names and a default avatar. It saves the user,
    /// mails a password token with new-user content, and returns a JWT at once.
    /// </summary>
    public async Task<UserConnected> CreateUserByMail(string mail)
    {
       
            var user = new User
            {
                UserId = Guid.NewGuid().ToString(),
                Email = mail,
                Firstname = "",
                Lastname = "",
                Biography = "",
                Role = Role.USER,
                Avatar = "https://euc.li/0x0000000000000000000000000000000000000000"
            };

            db.Users.Add(user);
            await db.SaveChangesAsync();

            await SendPasswordToken(user, _mailingService.CreateNewUserMailContent(user));

            var userConnected = user.ToUserConnectedDto() with
            {
                Token = GetJwt(user)
            };

            return userConnected;
    }

    /// <summary>
    /// The token is resolved first and yields the user id. A missing or deleted user then raises a
    /// plain Exception rather than a bad-request one. On success the password is hashed and a JWT
    /// is returned, so setting the password also logs the user in.
    /// </summary>
    public async Task<UserConnected> SetPassword(SetPasswordRequest request)
    {
        var resetToken = await UseResetToken(request.Token);

        var user = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == resetToken.UserId && u.DeletedAt == null);
        if (user == null) throw new Exception("user not found!");

        user.Password = PasswordHashing.HashPassword(request.Password);

        db.Users.Update(user);

        await db.SaveChangesAsync();

        var userConnected = user.ToUserConnectedDto() with
        {
            Token = GetJwt(user)
        };

        return userConnected;
    }


    /// <summary>
    /// The public entry always uses the signup mode, where the email must not belong to a live
    /// user.
    /// </summary>
    public async Task<bool> GetOtpByMailAsync(MpcOtpRequest request)
    {
        return await GetOtpByMailAsync(request, false);
    }

    /// <summary>
    /// User_id carries an email here. In signup mode (false), an email held by a live user is
    /// rejected; otherwise an OTP from the external "otp" endpoint is mailed to that address. In
    /// reset mode (true), the email must belong to a live user, and a reset-password mail with a
    /// token is sent instead of an OTP.
    /// </summary>
    private async Task<bool> GetOtpByMailAsync(MpcOtpRequest request, bool allowExistingEmail)
    {

        if (!allowExistingEmail)
        {
            var MailDb = await db.Set<User>()
                .AsNoTracking()
                .SingleOrDefaultAsync(u => u.Email == request.User_id && u.DeletedAt == null);

            if (MailDb != null) throw new BadHttpRequestException("Email is already used !");

            var otp = await PostMpc<McpOtpResponse>("otp", request);
            await QueueMail(request.User_id, _mailingService.CreateOtpContent(otp.Otp));

            return true;
        }
        else
        {

            var MailDb = await db.Set<User>()
                .AsNoTracking()
                .SingleOrDefaultAsync(u => u.Email == request.User_id && u.DeletedAt == null);

            if (MailDb == null) throw new BadHttpRequestException("User Not registered !");
            await SendPasswordToken(MailDb, _mailingService.CreateMailContent(MailDb, NotificationType.USER_RESET_PASSWORD, true));

            return true;
        }

    }

    public async Task<McpOtpCheckingResponse> CheckOpt(MpcOtpChecking request)
    {
        // After the external check call returns, one bulk update clears DeletedAt for every user
        // with that email, reviving soft-deleted accounts. ExecuteUpdateAsync writes straight to
        // the database, bypassing change tracking and SaveChangesAsync.
        var response = await PostMpc<McpOtpCheckingResponse>("otp/check", request);

        await db.Set<User>()
            .Where(v => v.Email == request.User_id)
            .ExecuteUpdateAsync(v => v.SetProperty(v => v.DeletedAt, (DateTime?)null));


        return response;
    }

    /// <summary>
    /// Routes to the reset mode of GetOtpByMailAsync, which needs an existing live account.
    /// </summary>
    public async Task<bool> RequestForResetPassword(string mail)
    {
        return await GetOtpByMailAsync(new MpcOtpRequest { User_id = mail }, true);
    }

    /// <summary>
    /// Same token and hashing steps as SetPassword, but it returns true instead of issuing a JWT.
    /// </summary>
    public async Task<bool> ResetPassword(SetPasswordRequest request)
    {
        var resetToken = await UseResetToken(request.Token);

        var user = await db.Set<User>().SingleOrDefaultAsync(u => u.UserId == resetToken.UserId && u.DeletedAt == null);
        if (user == null) throw new Exception("user not found!");


        user.Password = PasswordHashing.HashPassword(request.Password);
        db.Users.Update(user);


        await db.SaveChangesAsync();

        return true;
    }

    /// <summary>
    /// Counts live users, narrowed by role through the same FilterByRole used in GetAll.
    /// </summary>
    public async Task<int> CountUsers(CountRequest request)
    {
        var query = db.Users.AsNoTracking()
              .AsSplitQuery()
              .Where(u => u.DeletedAt == null);

        query = query.FilterByRole(request.Role);


        var itemsCount = await query.CountAsync();

        return itemsCount;
    }

    /// <summary>
    /// Soft-deletes the caller's own account; FirstOrDefault means duplicate ids do not throw here.
    /// </summary>
    public async Task<bool> DeleteMyAccount(UserIdentity user)
    {

         
        var reqUser = await db.Set<User>().FirstOrDefaultAsync(u => u.UserId == user.UserId && u.DeletedAt == null);
        if (reqUser == null) throw new BadHttpRequestException("User not Found");
        reqUser.DeletedAt = DateTime.UtcNow;
        db.Update(reqUser);
        await db.SaveChangesAsync();
        return true;
    }
}
