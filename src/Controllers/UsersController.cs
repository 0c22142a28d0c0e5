/*
 * Exposes HTTP endpoints that sign users in and up, handle passwords and one-time codes, and read,
 * update, count and delete user accounts. Every action passes its input straight to the injected
 * user service and wraps the returned value in a 200 response. Failures therefore surface as
 * exceptions, thrown either by the service or by the few guard checks here. Authorized actions
 * forward the caller's UserIdentity or UserId from the base controller so the service knows who is
 * acting.
 */
using System.Security.Cryptography;
using System.Web;
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;
using com.brimedor.Models;
using Com.Brimedor.Services.Interfaces;
using Com.Brimedor.Models.Response;
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Services.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Com.Brimedor.Domains.Attributes;
using Com.Brimedor.Exceptions;
using Microsoft.AspNetCore.SignalR;

namespace Com.Brimedor.Controllers
{
    /// <summary>
    /// The [controller] token resolves to Users, so every route below sits under /Users;
    /// ApiController adds automatic 400 responses for invalid models and infers where each
    /// parameter binds from.
    /// </summary>
    [Route("[controller]")]
    [ApiController]
    public class UsersController : BaseController
    {
        private readonly ILogger<UsersController> _logger;
        private readonly IUserService _userService;
        private readonly AppSettings _appSettings;

        public UsersController(ILogger<UsersController> logger, IUserService userService, IOptions<AppSettings> appSettings)
        {
            _logger = logger;
            _userService = userService;
            // Value is read once here, and this controller instance keeps that same settings
            // object.
            _appSettings = appSettings.Value;
        }
        /// <summary>
        /// Sign-in
        /// </summary>
        [HttpPost("oauth/sign-in")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignIn([FromBody] EncryptedData request)
        {
            // The request object fills the {request} placeholder as structured log data rather
            // than being concatenated into the message.
            _logger.LogInformation("Start logging in. Request: {request}", request);
            var wallet = await _userService.GetOrCreateUserByAddress(request);
            return Ok(wallet);
        }

        /// <summary>
        /// Sign-in
        /// </summary>
        [HttpPost("oauth/sign-in2")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignInByLogin([FromBody] LoginRequest request)
        {
            _logger.LogInformation("Start logging in.");
            var wallet = await _userService.LoginByMailAndPassword(request);
            return Ok(wallet);
        }

        /// <summary>
        /// Recupérer le compte d'un user authentifié 
        /// </summary>
        [Authorize]
        [HttpGet("current")]
        [ProducesResponseType(typeof(UserDto), 200)]
        public async Task<IActionResult> GetCurrentUser()
        {
            var response = await _userService.GetCurrentUser(UserIdentity);

            return Ok(response);
        }
        
        /// <summary>
        /// Recupérer le compte via son addresse
        /// </summary>
        [Authorize]
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(UserDto), 200)]
        public async Task<IActionResult> GetUserByAddress(string id)
        {
            // The route segment is named id but is handed to the service as the address to look
            // up, along with the caller's identity.
            var wallet = await _userService.GetUserByAddress(UserIdentity, id);
            return Ok(wallet);
        }
        
        /// <summary>
        /// Mettre à jour le profile d'un user authentifié 
        /// </summary>
        [Authorize]
        [HttpPut]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateProfile([FromBody] UpdateUserRequest request)
        {
            // The target id here is always the caller's own UserId, while the SUPERADMIN overload
            // below takes it from the route; both reach the same service method.
            var wallet = await _userService.UpdateUser(UserIdentity, UserId, request);
            return Ok(wallet);
        }
        
        /// <summary>
        /// Mettre à jour le compte d'un user
        /// </summary>
        [Authorize(Role.SUPERADMIN)]
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateUser(string id, [FromBody] UpdateUserRequest request)
        {
            var wallet = await _userService.UpdateUser(UserIdentity, id, request);
            return Ok(wallet);
        }

        /// <summary>
        /// Récupérer la liste des utilisateurs avec le niveau de pagination
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(PaginationResult<UserDto>), 200)]
        public async Task<IActionResult> GetAll([FromQuery] ListUserRequest request)
        {
            var response = await _userService.GetAll(request);
            return Ok(response);
        }
        
        /// <summary>
        /// Supprimer un compte
        /// </summary>
        [Authorize]
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> DeleteUser(string id)
        {
            var response = await _userService.DeleteUser(id);

            return Ok(response);
        }

        /// <summary>
        /// Because the body binds to a plain string, the client must send a bare JSON string
        /// literal rather than an object with a mail field.
        /// </summary>
        [HttpPost("oauth/sign-up")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SignUp([FromBody] string mail)
        {
            _logger.LogInformation("SignUp: {mail}", mail);

            var user = await _userService.CreateUserByMail(mail);
            return Ok(user);
        }

        [HttpPost("oauth/set_password")]
        [ProducesResponseType(typeof(UserConnected), 200)]
        public async Task<IActionResult> SetPassword([FromBody] SetPasswordRequest request)
        {
            _logger.LogInformation("SetPassword");

            var user = await _userService.SetPassword(request);
            return Ok(user);
        }
        
        [HttpPost("otp-login")]
        public async Task<IActionResult> OtpLogin([FromBody] MpcOtpRequest request)
        {
            var reply = await _userService.GetOtpByMailAsync(request);
            
            return Ok(reply);
        }
        
        /// <summary>
        /// No ProducesResponseType is declared here or on the one-time-code request above, so API
        /// descriptions show no response type for either.
        /// </summary>
        [HttpPost("check-otp")]
        public async Task<IActionResult> CheckOpt([FromBody] MpcOtpChecking request)
        {
            var reply = await _userService.CheckOpt(request);
                
            return Ok(reply);
        }

        /// <summary>
        /// This overload shares the name UpdateUser but is told apart by the step segment, e.g. PUT
        /// /Users/abc/step/2 lands here with id abc and step 2.
        /// </summary>
        [Authorize]
        [HttpPut("{id}/step/{step}")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> UpdateUser(string id, int step)
        {
            // The path id must equal the caller's UserId: the same PUT /Users/abc/step/2 from a
            // user whose id is xyz throws ForbiddenException before the service is called.
            if (id != UserId) throw new ForbiddenException("Not your account");
            var result = await _userService.UpdateUserStep(id, step);

            return Ok(result);
        }
        
        /// <summary>
        /// Both roles are passed to the attribute, and the attribute itself decides whether holding
        /// either one is enough.
        /// </summary>
        [HttpPut("{id}/toggle-voting")]
        [Authorize(Role.SCIENTIFICCOMMITTEE, Role.SUPERADMIN)]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> ToggleVoting(string id)
        {
            var result = await _userService.ToggleVoting(id);

            return Ok(result);
        }

        /// <summary>
        /// POST on this path starts a reset from an email address, while PUT on the same path
        /// finishes it with a token; the HTTP verb alone selects the action.
        /// </summary>
        [HttpPost("oauth/reset_password")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> RequestForResetPassword([FromBody] RequestForResetPasswordRequest request)
        {
            // A null or empty Email is rejected with REQUEST_INVALID before any service call, so
            // the service never receives a blank address.
            if (string.IsNullOrEmpty(request.Email))
                throw new BusinessException(ErrorCode.REQUEST_INVALID);
            
            var result = await _userService.RequestForResetPassword(request.Email);
            
            return Ok(result);
        }
        
        [HttpPut("oauth/reset_password")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> ResetPassword([FromBody] SetPasswordRequest request)
        {
            // A null or empty Token is rejected with REQUEST_INVALID before the service runs.
            if (string.IsNullOrEmpty(request.Token))
                throw new BusinessException(ErrorCode.REQUEST_INVALID);
            
            var result = await _userService.ResetPassword(request);
            
            return Ok(result);
        }
        
        /// <summary>
        /// The literal segment count outranks the {id} template in routing, so GET /Users/count
        /// reaches this action and not GetUserByAddress.
        /// </summary>
        [HttpGet("count")]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<IActionResult> CountUsers([FromQuery] CountRequest request)
        {
            var result = await _userService.CountUsers(request);
            
            return Ok(result);
        }
        
        /// <summary>
        /// As with count, the literal me wins over {id}: DELETE /Users/me reaches this action,
        /// while DELETE /Users/abc reaches DeleteUser.
        /// </summary>
        [HttpDelete("me")]
        [ProducesResponseType(typeof(bool), 200)]
        public async Task<IActionResult> DeleteMyAccount()
        {
            // The account to delete comes from the caller's UserIdentity, not from the route.
            var result = await _userService.DeleteMyAccount(UserIdentity);
            
            return Ok(result);
        }

    }
    
    
    
}
