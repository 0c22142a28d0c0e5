using Com.Brimedor.Controllers;
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Models.Request;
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
    public async Task<UserDto> GetUserById(string address)
    {
        var userDb = await db.Set<User>()
            .AsNoTracking()
            .SingleOrDefaultAsync(u => u.Id == address && !u.Deleted);

        if (userDb == null) throw new BadHttpRequestException("User not found");

        return new UserDto
        {
            Id = userDb.Id,
            Address = userDb.Address,
            Mail = userDb.Email,
            Description = userDb.Description,
            FirstName = userDb.FirstName,
            LastName = userDb.LastName,
            ParrainId = userDb.ParrainId,
            Role = userDb.Role,
            AvatarUrl = userDb.AvatarUrl,
            VotingDelayToRemind = userDb.VotingDelayToRemind,
        };
    }

    public async Task<UserDto> GetUserByAddress(UserIdentity usr, string address)
    {
        var user = usr;
         
         var userDb = await db.Set<User>()
             .AsNoTracking()
             .SingleOrDefaultAsync(u => u.Id == user.Id && !u.Deleted);

        if (userDb == null) throw new BadHttpRequestException("User not found");

        return new UserDto
        {
            Id = userDb.Id,
            Address = userDb.Address,
            Mail = userDb.Email,
            Description = userDb.Description,
            FirstName = userDb.FirstName,
            LastName = userDb.LastName,
            ParrainId = userDb.ParrainId,
            Role = userDb.Role,
            AvatarUrl = userDb.AvatarUrl,
            VotingDelayToRemind = userDb.VotingDelayToRemind,
        };
    }



    public async Task<UserConnected> GetOrCreateUserByAddress(EncryptedData request)
    {
        var user = GetUser();
        var newUser = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == user.Id);

        if (newUser == null) throw new BadHttpRequestException("User not found");

        newUser.Address = _encryptionUtility.Decrypt<string>(request.EncryptedAddress);

        UserDto ownerDto;

        db.Update(newUser);

        var campaign = await _campaigns.Instance.GetUnique(await GetCampaign(), null);

        foreach (var social in campaign.Socials)
        {
            var firstInt = social.Platform == Platform.Instagram ? 1 : 2;
            if (newUser.Grade >= firstInt)
            {
                newUser.ConnectedPlatforms = newUser.ConnectedPlatforms.Where(cp => cp.Platform != social.Platform).ToList();
                newUser.ConnectedPlatforms.Add(new ConnectedPlatforms { Platform = social.Platform, Username = "", AuthToken = "", AccessToken = "", Id = "" });
                newUser.Grade -= firstInt;
            }

            await db.SaveChangesAsync();
        }

        var owner = await db.Set<User>().AsNoTracking().Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge)
            .ThenInclude(b => b.FilterBadges)
            .Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge.Buttons).SingleOrDefaultAsync(o => o.Id == user.Id);

        if (owner == null) throw new BadHttpRequestException("User not found");


        if (owner.Karma == 0) owner.Karma = await _karmaService.GetMinimumKarmaFromUser(user.Id);

        ownerDto = new UserDto
        {
            Id = owner.Id,
            Address = owner.Address,
            Mail = owner.Email,
            FirstName = owner.FirstName,
            LastName = owner.LastName,
            ParrainId = owner.ParrainId,
            Role = owner.Role,
            Description = owner.Description,
            AvatarUrl = owner.AvatarUrl,
            Karma = owner.Karma,
            Badges = owner.Badges.Select(u => new BadgeOwn
            { Id = u.Badge.Id, AvatarUrl = u.Badge.AvatarUrl, Category = u.Badge.Category, Permanent = u.Badge.Permanent, Color = u.Badge.Color, FilterBadges = u.Badge.FilterBadges.Select(f => new FilterBadgeDto { Id = f.Id, Description = f.Description, Level = f.Level, Name = f.Name, OrderId = f.OrderId, Rarity = f.Rarity }).ToList(), Buttons = u.Badge.Buttons.Select(b => new ButtonDto { Id = b.Id, Color = b.Color, Name = b.Name, OrignalUrl = b.OrignalUrl, Url = b.Url }).ToList(), ExpirationDate = u.ExpirationDate, Content = u.Badge.Content, Description = u.Badge.Description, FailMailContent = u.Badge.FailMailContent, FailMailObject = u.Badge.FailMailObject, Level = u.Badge.Level, Name = u.Badge.Name, Rarity = u.Badge.Rarity, SuccessMailContent = u.Badge.SuccessMailContent, SuccessMailObject = u.Badge.SuccessMailObject, Type = u.Badge.Type, UserOwnerId = u.UserOwnerId, BadgeId = u.BadgeId, OrderId = u.OrderId }).ToList()
        };
        var isGasless = true;

        async Task<long> CheckLastLink()
        {
            if (owner.ParrainLinkDate == null) return 0;

            TimeSpan difference = DateTime.UtcNow - owner.ParrainLinkDate.Value;
            long differenceInDays = (long)difference.TotalDays;
            return differenceInDays;
        }

        if (owner.ParrainId != null && await CheckLastLink() < 7)
        {
            var parrain = await db.Set<User>().AsNoTracking().SingleOrDefaultAsync(u => u.Id == owner.ParrainId);
            isGasless = await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, owner.Address!) && await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, parrain!.Address!);
        }

        var userConnected = new UserConnected
        {
            User = ownerDto,
            IsGasless = isGasless == true || (await GetCampaign() != null && await GetCampaign() != 50324) || (await GetCampaign() != null && await GetCampaign() != 1287),
            Token = GetJwt(user)
        };
        if (ownerDto != null && !String.IsNullOrEmpty(request.Referrer))
        {
            ownerDto.Referrer = request.Referrer[..AddressLength];
            if (newUser.Address != null)
                await AffiliationLinksAsyncServices(dto: ownerDto, Address: newUser.Address);
        }
        return userConnected;
    }

    public async Task<PaginationResult<UserDto>> GetAll(ListUserRequest request)
    {
        var query = db.Set<User>()
             .AsNoTracking()
             .AsSplitQuery()
             .Where(u => !u.Deleted);

        query = query.FilterByRole(request.Role);
        int itemsCount = await query.CountAsync();

        query = query.GetOrderBy(request.OrderBy, request.Descending)
                     .ApplyPaging(request.Page, request.ItemsByPage);

        if (await query.CountAsync() == 0) throw new BadHttpRequestException("No users Found Found");

        var users = await query
            .Select(u => new UserDto
            {
                Id = u.Id,
                Mail = u.Email,
                Address = u.Address,
                FirstName = u.FirstName,
                LastName = u.LastName,
                Description = u.Description,
                Role = u.Role,
                ParrainId = u.ParrainId,
                Wallet = u.Wallet,
                AvatarUrl = u.AvatarUrl,
                VotingDelayToRemind = u.VotingDelayToRemind,
            })
            .ToListAsync();

        if (users.Count == 0) throw new BadHttpRequestException("No Users Found");
        return new PaginationResult<UserDto>
        {
            Items = users,
            HasNextPage = itemsCount > ((request.Page + 1) * request.ItemsByPage),
            TotalCount = itemsCount
        };
    }

    public async Task<bool> DeleteUser(string userId)
    {

        var connectedUser = GetUser();
       
        var user = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == userId );
        if (user == null) throw new BadHttpRequestException("User not Found");

        user.Deleted = true;
        db.Update(user);
        await db.SaveChangesAsync();

        return true;
    }

    public async Task<bool> UpdateUser(UserIdentity user, string address, UpdateUserRequest request)
    {
         
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == user.Id && !u.Deleted);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.FirstName = request.FirstName ?? "";
        userDb.LastName = request.LastName ?? "";
        userDb.Address = address;
        userDb.ParrainId = request.ParrainId;
        userDb.Description = request.Description;
        userDb.AvatarUrl = request.AvatarUrl;

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }

    public async Task<bool> UpdateUserStep(string id, int step)
    {
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == id && !u.Deleted);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.Step = step;

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }


    public async Task<bool> ToggleVoting(string id)
    {
        var userDb = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == id && !u.Deleted);
         
        if (userDb == null) throw new BadHttpRequestException("User not Found");

        userDb.VotingDelayToRemind = !userDb.VotingDelayToRemind;

        db.Users.Update(userDb);
        await db.SaveChangesAsync();
        return true;
    }

    public async Task<UserConnected> LoginByMailAndPassword(LoginRequest request)
    {
        var campaign = await _campaigns.Instance.GetUnique(1, null);

        var user = await db.Set<User>()
            .AsSplitQuery()
            .Where(u => u.WalletAddress == null)
            .SingleOrDefaultAsync(u => u.Email == request.Email);

            
        if (user == null || !PasswordHashing.VerifyPassword(request.Password, user.Password!)) throw new BadHttpRequestException("User not found !");

        var owner = await db.Set<User>().Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge)
            .ThenInclude(b => b.FilterBadges)
            .Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge.Buttons).SingleOrDefaultAsync(o => o.Id == user.Id);
        if (owner.Karma == 0) owner.Karma = await _karmaService.GetMinimumKarmaFromUser(user.Id);
        if (owner == null) throw new BadHttpRequestException("User not found");

        var ownerDto = new UserDto
        {
            Id = owner.Id,
            Address = owner.WalletAddress,
            Mail = owner.Email,
            FirstName = owner.FirstName,
            LastName = owner.LastName,
            ParrainId = owner.ParrainId,
            Role = owner.Role,
            Description = owner.Description,
            AvatarUrl = owner.AvatarUrl,
            Karma = owner.Karma,
            Badges = owner.Badges.Select(u => new BadgeOwn
            { Id = u.Badge.Id, AvatarUrl = u.Badge.AvatarUrl, Category = u.Badge.Category, Permanent = u.Badge.Permanent, Color = u.Badge.Color, FilterBadges = u.Badge.FilterBadges.Select(f => new FilterBadgeDto { Id = f.Id, Description = f.Description, Level = f.Level, Name = f.Name, OrderId = f.OrderId, Rarity = f.Rarity }).ToList(), Buttons = u.Badge.Buttons.Select(b => new ButtonDto { Id = b.Id, Color = b.Color, Name = b.Name, OrignalUrl = b.OrignalUrl, Url = b.Url }).ToList(), ExpirationDate = u.ExpirationDate, Content = u.Badge.Content, Description = u.Badge.Description, FailMailContent = u.Badge.FailMailContent, FailMailObject = u.Badge.FailMailObject, Level = u.Badge.Level, Name = u.Badge.Name, Rarity = u.Badge.Rarity, SuccessMailContent = u.Badge.SuccessMailContent, SuccessMailObject = u.Badge.SuccessMailObject, Type = u.Badge.Type, UserOwnerId = u.UserOwnerId, BadgeId = u.BadgeId, OrderId = u.OrderId }).ToList()
        };

        var isGasless = true;

        async Task<long> CheckLastLink()
        {
            if (owner.ParrainLinkDate == null) return 0;

            TimeSpan difference = DateTime.UtcNow - owner.ParrainLinkDate.Value;
            long differenceInDays = (long)difference.TotalDays;
            return differenceInDays;
        }

        if (owner.ParrainId != null && await CheckLastLink() < 7)
        {
            var parrain = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == owner.ParrainId);
            isGasless = await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, owner.Address!) && await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, parrain!.Address!);
        }

        var userConnected = new UserConnected
        {
            User = ownerDto,
            IsGasless = isGasless == true || (await GetCampaign() != null && await GetCampaign() != 50324) || (await GetCampaign() != null && await GetCampaign() != 1287),
            Token = GetJwt(user)
        };

        return userConnected;

    }

    public async Task<UserConnected> CreateUserByMail(string mail)
    {
       
            var user = new User
            {
                Id = Guid.NewGuid().ToString(),
                Address = "",
                WalletAddress = "",
                Email = mail,
                FirstName = "",
                LastName = "",
                Description = "",
                Karma = 50,
                Role = Role.User,
                AvatarUrl = "https://euc.li/0x0000000000000000000000000000000000000000"
            };

            db.Users.Add(user);
            await db.SaveChangesAsync();

            var owner = await db.Set<User>().Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge)
            .ThenInclude(b => b.FilterBadges)
            .Include(u => u.Badges)
            .ThenInclude(ub => ub.Badge.Buttons).SingleOrDefaultAsync(o => o.Id == user.Id);

            if (owner == null) throw new BadHttpRequestException("User not found");

            var ownerDto = new UserDto
            {
                Id = owner.Id,
                Address = owner.Address,
                Mail = owner.Email,
                FirstName = owner.FirstName,
                LastName = owner.LastName,
                ParrainId = owner.ParrainId,
                Role = owner.Role,
                Description = owner.Description,
                AvatarUrl = owner.AvatarUrl,
                Karma = owner.Karma,
                Badges = owner.Badges.Select(u => new BadgeOwn
            { Id = u.Badge.Id, AvatarUrl = u.Badge.AvatarUrl, Category = u.Badge.Category, Permanent = u.Badge.Permanent, Color = u.Badge.Color, FilterBadges = u.Badge.FilterBadges.Select(f => new FilterBadgeDto { Id = f.Id, Description = f.Description, Level = f.Level, Name = f.Name, OrderId = f.OrderId, Rarity = f.Rarity }).ToList(), Buttons = u.Badge.Buttons.Select(b => new ButtonDto { Id = b.Id, Color = b.Color, Name = b.Name, OrignalUrl = b.OrignalUrl, Url = b.Url }).ToList(), ExpirationDate = u.ExpirationDate, Content = u.Badge.Content, Description = u.Badge.Description, FailMailContent = u.Badge.FailMailContent, FailMailObject = u.Badge.FailMailObject, Level = u.Badge.Level, Name = u.Badge.Name, Rarity = u.Badge.Rarity, SuccessMailContent = u.Badge.SuccessMailContent, SuccessMailObject = u.Badge.SuccessMailObject, Type = u.Badge.Type, UserOwnerId = u.UserOwnerId, BadgeId = u.BadgeId, OrderId = u.OrderId }).ToList()
            };

            var userConnected = new UserConnected
            {
                User = ownerDto,
                IsGasless = true,
                Token = GetJwt(user)
            };

            return userConnected;
    }

    public async Task<UserConnected> SetPassword(SetPasswordRequest request)
    {
        var user = GetUser();

        var campaign = await _campaigns.Instance.GetUnique(await GetCampaign(), null);

        var setPassword = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == user.Id);
        if (setPassword == null) throw new Exception("user not found!");

        setPassword.Password = PasswordHashing.HashPassword(request.Password);
        setPassword.AutoGeneratedPassword = false;

        if (setPassword.WalletAddress == null)
        {
            var wallet = Web3Connection.CreateWallet();
            var publicAddress = await Web3Connection.GetPublicAddressPKey(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, wallet.Item2);
            if (campaign != null && campaign.Id != 50324 && campaign.Id != 1287) await Web3Connection.GaslessMint(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, publicAddress, campaign.DefaultToken!);
            setPassword.WalletAddress = wallet.Item1;
            setPassword.Address = publicAddress;
        }

        db.Users.Update(setPassword);

        await db.SaveChangesAsync();

        var userIdentity = new UserIdentity { Id = setPassword.Id };

        var (ownerDto, isGasless) = await GetUserProfileAndGaslessStatus(setPassword, campaign);

        if (request.referrer != null && request.referrer.Length > 0)
        {
            ownerDto.Referrer = request.referrer[..AddressLength];
            await AffiliationLinksAsyncServices(dto: ownerDto, Address: ownerDto.Address!);
        }

        var userConnected = new UserConnected
        {
            User = ownerDto,
            IsGasless = isGasless == true || (await GetCampaign() != null && await GetCampaign() != 50324) || (await GetCampaign() != null && await GetCampaign() != 1287),
            Token = GetJwt(userIdentity)
        };

        return userConnected;
    }


    private async Task<(UserDto, bool?)> GetUserProfileAndGaslessStatus(User owner, Campaign? campaign)
    {
        var badges = await db.Set<User>().Where(u => u.Id == owner.Id).Include(u => u.Badges)
        .ThenInclude(ub => ub.Badge)
        .ThenInclude(b => b.FilterBadges)
        .Include(u => u.Badges)
        .ThenInclude(ub => ub.Badge.Buttons).SingleOrDefaultAsync();

        var ownerDto = new UserDto
        {
            Id = owner.Id,
            Address = owner.WalletAddress,
            Mail = owner.Email,
            FirstName = owner.FirstName,
            LastName = owner.LastName,
            ParrainId = owner.ParrainId,
            Role = owner.Role,
            Description = owner.Description,
            AvatarUrl = owner.AvatarUrl,
            Karma = owner.Karma,
             Badges = owner.Badges.Select(u => new BadgeOwn
                { Id = u.Badge.Id, AvatarUrl = u.Badge.AvatarUrl, Category = u.Badge.Category, Permanent = u.Badge.Permanent, Color = u.Badge.Color, FilterBadges = u.Badge.FilterBadges.Select(f => new FilterBadgeDto { Id = f.Id, Description = f.Description, Level = f.Level, Name = f.Name, OrderId = f.OrderId, Rarity = f.Rarity }).ToList(), Buttons = u.Badge.Buttons.Select(b => new ButtonDto { Id = b.Id, Color = b.Color, Name = b.Name, OrignalUrl = b.OrignalUrl, Url = b.Url }).ToList(), ExpirationDate = u.ExpirationDate, Content = u.Badge.Content, Description = u.Badge.Description, FailMailContent = u.Badge.FailMailContent, FailMailObject = u.Badge.FailMailObject, Level = u.Badge.Level, Name = u.Badge.Name, Rarity = u.Badge.Rarity, SuccessMailContent = u.Badge.SuccessMailContent, SuccessMailObject = u.Badge.SuccessMailObject, Type = u.Badge.Type, UserOwnerId = u.UserOwnerId, BadgeId = u.BadgeId, OrderId = u.OrderId }).ToList()
        };

        async Task<long> CheckLastLink()
        {
            if (owner.ParrainLinkDate == null) return 0;

            TimeSpan difference = DateTime.UtcNow - owner.ParrainLinkDate.Value;
            long differenceInDays = (long)difference.TotalDays;
            return differenceInDays;
        }

        if (owner.ParrainId != null && await CheckLastLink() < 7)
        {
            var parrain = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == owner.ParrainId);

            var isGasless = await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, owner.Address!) && await Web3Connection.IsGasless(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, parrain!.Address!);

            return (ownerDto, isGasless == true || (await GetCampaign() != null && await GetCampaign() != 50324));
        }

        return (ownerDto, false);
    }

    public async Task<bool> GetOtpByMailAsync(MpcOtpRequest request)
    {
        return await GetOtpByMailAsync(request, false);
    }

    private async Task<bool> GetOtpByMailAsync(MpcOtpRequest request, bool allowExistingEmail)
    {
        using var smtpClient = new MailKit.Net.Smtp.SmtpClient();
        await smtpClient.ConnectAsync(_mailSettings.SmtpHost, _mailSettings.SmtpPort, _mailSettings.SmtpUseSSL);
        await smtpClient.AuthenticateAsync(_mailSettings.SmtpUsername, _mailSettings.SmtpPassword);

        if (!allowExistingEmail)
        {
            var MailDb = await db.Set<User>()
                .AsNoTracking()
                .SingleOrDefaultAsync(u => u.Email == request.Email);

            if (MailDb != null) throw new BadHttpRequestException("Email is already used !");

            var BodyList = _templateService.TemplateService.GetReplacementList(null!, MailType.UserCreateOtp);
            var message = new MimeKit.MimeMessage();

            message.From.Add(new MimeKit.MailboxAddress(_mailSettings.SmtpFromName, _mailSettings.SmtpFromAddress));
            message.To.Add(MimeKit.MailboxAddress.Parse(request.Email));
            message.Subject = BodyList![1];



            var body = new MimeKit.BodyBuilder();

            body.HtmlBody = BodyList[0];

            message.Body = body.ToMessageBody();

            await smtpClient.SendAsync(message);

            return true;
        }
        else
        {

            var MailDb = await db.Set<User>()
                .AsNoTracking()
                .SingleOrDefaultAsync(u => u.Email == request.Email);

            if (MailDb == null) throw new BadHttpRequestException("User Not registered !");
            MailDb.AutoGeneratedPassword = true;
            var otp = PasswordHashing.RandomString(16);
            MailDb.Password = PasswordHashing.HashPassword(otp);


            db.Update(MailDb);
            await db.SaveChangesAsync();

            var BodyList = _templateService.TemplateService.GetReplacementList(otp, MailType.ResetPassword);
            var message = new MimeKit.MimeMessage();

            message.From.Add(new MimeKit.MailboxAddress(_mailSettings.SmtpFromName, _mailSettings.SmtpFromAddress));
            message.To.Add(MimeKit.MailboxAddress.Parse(request.Email));
            message.Subject = BodyList![1];



            var body = new MimeKit.BodyBuilder();

            body.HtmlBody = BodyList[0];

            message.Body = body.ToMessageBody();

            await smtpClient.SendAsync(message);

            return true;
        }

    }

    public async Task<McpOtpCheckingResponse> CheckOpt(MpcOtpChecking request)
    {
        var user = GetUser();

        var campaign = await _campaigns.Instance.GetUnique(await GetCampaign(), null);

        var otpDb = await db.Set<User>().SingleOrDefaultAsync(u => u.Email == request.Email);

        if (otpDb == null || otpDb.Password == null || request.otpUuid == null || !PasswordHashing.VerifyPassword(request.otpUuid, otpDb.Password)) throw new BadHttpRequestException("User Not ExistingEmail !");

        otpDb.AutoGeneratedPassword = null;

        db.Update(otpDb);

        await db.SaveChangesAsync();

        await db.Set<User>()
            .Where(v => v.Email == request.Email)
            .ExecuteUpdateAsync(v => v.SetProperty(v => v.Deleted, false));

        var wallet = Web3Connection.CreateWallet();
        var publicAddress = await Web3Connection.GetPublicAddressPKey(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, wallet.Item2);
        if (campaign != null && campaign.Id != 50324 && campaign.Id != 1287) await Web3Connection.GaslessMint(campaign.Network, campaign.GaslessProviderUrl, campaign.ProxyAddress, publicAddress, campaign.DefaultToken!);

        var response = new McpOtpCheckingResponse { Wallet = wallet.Item1, Address = publicAddress };

        return response;
    }

    public async Task<bool> RequestForResetPassword(string mail)
    {
        return await GetOtpByMailAsync(new MpcOtpRequest { Email = mail }, true);
    }

    public async Task<bool> ResetPassword(SetPasswordRequest request)
    {
        var user = GetUser();

        var resetPassword = await db.Set<User>().SingleOrDefaultAsync(u => u.Id == user.Id);
        if (resetPassword == null) throw new Exception("user not found!");


        resetPassword.Password = PasswordHashing.HashPassword(request.Password);
        resetPassword.AutoGeneratedPassword = false;
        db.Users.Update(resetPassword);


        await db.SaveChangesAsync();

        return true;
    }

    public async Task<int> CountUsers(CountRequest request)
    {
        var query = db.Users.AsNoTracking()
              .AsSplitQuery()
              .Where(u => !u.Deleted);

        query = query.FilterByRole(request.Role).
        ApplyDateRange(request.StartDate, request.EndDate);


        var itemsCount = await query.CountAsync();

        return itemsCount;
    }

    public async Task<bool> DeleteMyAccount(UserIdentity user)
    {

        var connectedUser = GetUser();
         
        var reqUser = await db.Set<User>().FirstOrDefaultAsync(u => u.Id == user.Id && !u.Deleted);
        if (reqUser != null) reqUser.Deleted = true;
        db.Update(reqUser);
        await db.SaveChangesAsync();
        return true;
    }
}
