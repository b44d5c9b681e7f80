// Stands in for Microsoft.AspNet.Identity.Core (not served here): user and role managers, validators,
// PBKDF2 password hashing, token providers, IdentityResult, the sync extension forms and IdentityExtensions.
// Only what the site calls. The stand-in's IUser carries the account fields UserManager works with
// (the real library reaches them through several store interfaces).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }
        string UserName { get; set; }
        string Email { get; set; }
        bool EmailConfirmed { get; set; }
        string PasswordHash { get; set; }
        string SecurityStamp { get; set; }
        bool TwoFactorEnabled { get; set; }
        DateTime? LockoutEndDateUtc { get; set; }
        bool LockoutEnabled { get; set; }
        int AccessFailedCount { get; set; }
    }

    public interface IRole<out TKey>
    {
        TKey Id { get; }
        string Name { get; set; }
    }

    public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class, IUser<TKey>
    {
        Task CreateAsync(TUser user);
        Task UpdateAsync(TUser user);
        Task<TUser> FindByIdAsync(TKey userId);
        Task<TUser> FindByNameAsync(string userName);
        Task<TUser> FindByEmailAsync(string email);
        Task<IList<string>> GetRolesAsync(TUser user);
        Task AddToRoleAsync(TUser user, string roleName);
    }

    public interface IUserStore<TUser> : IUserStore<TUser, string> where TUser : class, IUser<string> { }

    public interface IRoleStore<TRole, in TKey> : IDisposable where TRole : class, IRole<TKey>
    {
        IQueryable<TRole> Roles { get; }
    }

    public class IdentityResult
    {
        /// <summary>
        /// A null errors array throws on ToList here, whereas the library substitutes a default
        /// error message.
        /// </summary>
        public IdentityResult(params string[] errors) : this(false, errors) { }
        IdentityResult(bool success, IEnumerable<string> errors) { Succeeded = success; Errors = errors.ToList(); }
        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
        public static IdentityResult Success { get { return new IdentityResult(true, new string[0]); } }
        public static IdentityResult Failed(params string[] errors) { return new IdentityResult(errors); }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
        public const string ExternalCookie = "ExternalCookie";
        public const string ExternalBearer = "ExternalBearer";
        public const string TwoFactorCookie = "TwoFactorCookie";
        public const string TwoFactorRememberBrowserCookie = "TwoFactorRememberBrowser";
    }

    public class IdentityMessage
    {
        public virtual string Destination { get; set; }
        public virtual string Subject { get; set; }
        public virtual string Body { get; set; }
    }

    public interface IIdentityMessageService { Task SendAsync(IdentityMessage message); }

    public interface IIdentityValidator<in T> { Task<IdentityResult> ValidateAsync(T item); }

    public class UserValidator<TUser, TKey> : IIdentityValidator<TUser> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        readonly UserManager<TUser, TKey> manager;
        public UserValidator(UserManager<TUser, TKey> manager) { this.manager = manager; AllowOnlyAlphanumericUserNames = true; }
        public bool AllowOnlyAlphanumericUserNames { get; set; }
        public bool RequireUniqueEmail { get; set; }

        public async Task<IdentityResult> ValidateAsync(TUser user)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(user.UserName)) errors.Add("Name cannot be null or empty.");
            else if (AllowOnlyAlphanumericUserNames && !Regex.IsMatch(user.UserName, @"^[A-Za-z0-9@_\.]+$"))
                errors.Add(string.Format("User name {0} is invalid, can only contain letters or digits.", user.UserName));
            else
            {
                var owner = await manager.FindByNameAsync(user.UserName);
                if (owner != null && !owner.Id.Equals(user.Id)) errors.Add(string.Format("Name {0} is already taken.", user.UserName));
            }
            if (RequireUniqueEmail)
            {
                if (string.IsNullOrWhiteSpace(user.Email)) errors.Add("Email cannot be null or empty.");
                else
                {
                    try { new System.Net.Mail.MailAddress(user.Email); }
                    catch (FormatException) { errors.Add(string.Format("Email '{0}' is invalid.", user.Email)); return IdentityResult.Failed(errors.ToArray()); }
                    var owner = await manager.FindByEmailAsync(user.Email);
                    if (owner != null && !owner.Id.Equals(user.Id)) errors.Add(string.Format("Email '{0}' is already taken.", user.Email));
                }
            }
            return errors.Count > 0 ? IdentityResult.Failed(errors.ToArray()) : IdentityResult.Success;
        }
    }

    public class UserValidator<TUser> : UserValidator<TUser, string> where TUser : class, IUser<string>
    {
        public UserValidator(UserManager<TUser, string> manager) : base(manager) { }
    }

    public class PasswordValidator : IIdentityValidator<string>
    {
        public int RequiredLength { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }

        public Task<IdentityResult> ValidateAsync(string item)
        {
            // Null is treated as empty here, whereas the library throws ArgumentNullException.
            item = item ?? "";
            var errors = new List<string>();
            if (item.Length < RequiredLength) errors.Add(string.Format("Passwords must be at least {0} characters.", RequiredLength));
            // The char.IsLetterOrDigit, IsDigit, IsLower and IsUpper tests used here accept any
            // Unicode letter or digit, so 'é' counts as lowercase. The library checks only the
            // ASCII ranges named in its messages.
            if (RequireNonLetterOrDigit && item.All(char.IsLetterOrDigit)) errors.Add("Passwords must have at least one non letter or digit character.");
            if (RequireDigit && !item.Any(char.IsDigit)) errors.Add("Passwords must have at least one digit ('0'-'9').");
            if (RequireLowercase && !item.Any(char.IsLower)) errors.Add("Passwords must have at least one lowercase ('a'-'z').");
            if (RequireUppercase && !item.Any(char.IsUpper)) errors.Add("Passwords must have at least one uppercase ('A'-'Z').");
            return Task.FromResult(errors.Count > 0 ? IdentityResult.Failed(string.Join(" ", errors)) : IdentityResult.Success);
        }
    }

    // PBKDF2 (HMAC-SHA1, 1000 iterations): base64 of 0x00 | 16-byte salt | 32-byte subkey.
    public class PasswordHasher
    {
        public virtual string HashPassword(string password)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, 16, 1000))
                return Convert.ToBase64String(new byte[] { 0 }.Concat(kdf.Salt).Concat(kdf.GetBytes(32)).ToArray());
        }

        /// <summary>
        /// Returns bool here, whereas the library's PasswordHasher returns a
        /// PasswordVerificationResult value.
        /// </summary>
        public virtual bool VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            if (hashedPassword == null || providedPassword == null) return false;
            var bytes = Convert.FromBase64String(hashedPassword);
            if (bytes.Length != 49 || bytes[0] != 0) return false;
            using (var kdf = new Rfc2898DeriveBytes(providedPassword, bytes.Skip(1).Take(16).ToArray(), 1000))
                return kdf.GetBytes(32).SequenceEqual(bytes.Skip(17));
        }
    }

    public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        Task<string> GenerateAsync(string purpose, UserManager<TUser, TKey> manager, TUser user);
        Task<bool> ValidateAsync(string purpose, string token, UserManager<TUser, TKey> manager, TUser user);
    }

    // Six-digit time-based codes (3-minute steps) keyed by the user's security stamp.
    public class TotpSecurityStampBasedTokenProvider<TUser, TKey> : IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// The code is taken from the first four bytes of the HMAC rather than the RFC 6238 dynamic
        /// truncation the library uses, so the two generally give different codes.
        /// </summary>
        static string Code(TUser user, string purpose, long step)
        {
            using (var h = new HMACSHA1(Encoding.UTF8.GetBytes(user.SecurityStamp ?? "")))
                return (BitConverter.ToUInt32(h.ComputeHash(Encoding.UTF8.GetBytes(purpose + ":" + user.Id + ":" + step)), 0) % 1000000).ToString("D6");
        }
        static long Step { get { return DateTime.UtcNow.Ticks / TimeSpan.FromMinutes(3).Ticks; } }
        public virtual Task<string> GenerateAsync(string purpose, UserManager<TUser, TKey> manager, TUser user) { return Task.FromResult(Code(user, purpose, Step)); }
        public virtual Task<bool> ValidateAsync(string purpose, string token, UserManager<TUser, TKey> manager, TUser user)
        {
            // Range(-2, 3) yields -2, -1 and 0. A code made at step 100 therefore passes at steps
            // 100, 101 and 102 and fails at 103. The library also accepts codes up to two steps
            // ahead.
            return Task.FromResult(Enumerable.Range(-2, 3).Any(i => Code(user, purpose, Step + i) == token));
        }
    }

    public class PhoneNumberTokenProvider<TUser> : TotpSecurityStampBasedTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        /// <summary>
        /// MessageFormat here, and Subject and BodyFormat below, are only stored. The stub has no
        /// NotifyAsync, whereas the library formats the message it sends with them.
        /// </summary>
        public string MessageFormat { get; set; }
    }

    public class EmailTokenProvider<TUser> : TotpSecurityStampBasedTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public string Subject { get; set; }
        public string BodyFormat { get; set; }
    }

    public class UserManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        readonly PasswordHasher hasher = new PasswordHasher();
        readonly Dictionary<string, IUserTokenProvider<TUser, TKey>> twoFactorProviders = new Dictionary<string, IUserTokenProvider<TUser, TKey>>();

        public UserManager(IUserStore<TUser, TKey> store)
        {
            Store = store;
            UserValidator = new UserValidator<TUser, TKey>(this);
            DefaultAccountLockoutTimeSpan = TimeSpan.Zero;
        }

        protected internal IUserStore<TUser, TKey> Store { get; set; }
        public IIdentityValidator<TUser> UserValidator { get; set; }
        public IIdentityValidator<string> PasswordValidator { get; set; }
        public bool UserLockoutEnabledByDefault { get; set; }
        public TimeSpan DefaultAccountLockoutTimeSpan { get; set; }
        public int MaxFailedAccessAttemptsBeforeLockout { get; set; }
        public IIdentityMessageService EmailService { get; set; }
        public IIdentityMessageService SmsService { get; set; }
        public IUserTokenProvider<TUser, TKey> UserTokenProvider { get; set; }

        public virtual void RegisterTwoFactorProvider(string twoFactorProvider, IUserTokenProvider<TUser, TKey> provider) { twoFactorProviders[twoFactorProvider] = provider; }

        public virtual async Task<IdentityResult> CreateAsync(TUser user)
        {
            var result = await UserValidator.ValidateAsync(user);
            if (!result.Succeeded) return result;
            if (user.SecurityStamp == null) user.SecurityStamp = Guid.NewGuid().ToString();
            if (UserLockoutEnabledByDefault) user.LockoutEnabled = true;
            await Store.CreateAsync(user);
            return IdentityResult.Success;
        }

        public virtual async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            if (PasswordValidator != null)
            {
                var result = await PasswordValidator.ValidateAsync(password);
                if (!result.Succeeded) return result;
            }
            user.PasswordHash = hasher.HashPassword(password);
            return await CreateAsync(user);
        }

        public virtual async Task<IdentityResult> UpdateAsync(TUser user)
        {
            var result = await UserValidator.ValidateAsync(user);
            if (!result.Succeeded) return result;
            await Store.UpdateAsync(user);
            return IdentityResult.Success;
        }

        public virtual Task<TUser> FindByIdAsync(TKey userId) { return Store.FindByIdAsync(userId); }
        public virtual Task<TUser> FindByNameAsync(string userName) { return Store.FindByNameAsync(userName); }
        public virtual Task<TUser> FindByEmailAsync(string email) { return Store.FindByEmailAsync(email); }

        async Task<TUser> Existing(TKey userId)
        {
            var user = await FindByIdAsync(userId);
            if (user == null) throw new InvalidOperationException("UserId not found.");
            return user;
        }

        public virtual async Task<IList<string>> GetRolesAsync(TKey userId) { return await Store.GetRolesAsync(await Existing(userId)); }

        public virtual async Task<IdentityResult> AddToRoleAsync(TKey userId, string role)
        {
            var user = await Existing(userId);
            if ((await Store.GetRolesAsync(user)).Contains(role, StringComparer.OrdinalIgnoreCase)) return IdentityResult.Failed("User already in role.");
            await Store.AddToRoleAsync(user, role);
            return IdentityResult.Success;
        }

        public virtual Task<bool> CheckPasswordAsync(TUser user, string password)
        {
            return Task.FromResult(user != null && hasher.VerifyHashedPassword(user.PasswordHash, password));
        }

        public virtual async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            var id = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            id.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()));
            id.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            id.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "ASP.NET Identity")); // anti-forgery tokens of signed-in users need it
            id.AddClaim(new Claim("AspNet.Identity.SecurityStamp", user.SecurityStamp ?? ""));
            foreach (var role in await Store.GetRolesAsync(user)) id.AddClaim(new Claim(ClaimTypes.Role, role));
            return id;
        }

        public virtual async Task<string> GenerateEmailConfirmationTokenAsync(TKey userId)
        {
            if (UserTokenProvider == null) throw new NotSupportedException("No IUserTokenProvider is registered.");
            return await UserTokenProvider.GenerateAsync("Confirmation", this, await Existing(userId));
        }

        public virtual async Task<IdentityResult> ConfirmEmailAsync(TKey userId, string token)
        {
            if (UserTokenProvider == null) throw new NotSupportedException("No IUserTokenProvider is registered.");
            var user = await Existing(userId);
            if (!await UserTokenProvider.ValidateAsync("Confirmation", token, this, user)) return IdentityResult.Failed("Invalid token.");
            user.EmailConfirmed = true;
            return await UpdateAsync(user);
        }

        /// <summary>
        /// No disposed flag is kept, so later calls still reach the store, whereas the library
        /// throws ObjectDisposedException after Dispose.
        /// </summary>
        public void Dispose() { Store.Dispose(); }
    }

    public class UserManager<TUser> : UserManager<TUser, string> where TUser : class, IUser<string>
    {
        public UserManager(IUserStore<TUser> store) : base(store) { }
    }

    public static class UserManagerExtensions
    {
        public static IdentityResult Create<TUser, TKey>(this UserManager<TUser, TKey> manager, TUser user, string password) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
        { return manager.CreateAsync(user, password).GetAwaiter().GetResult(); }
        public static TUser FindById<TUser, TKey>(this UserManager<TUser, TKey> manager, TKey userId) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
        { return manager.FindByIdAsync(userId).GetAwaiter().GetResult(); }
        public static TUser FindByEmail<TUser, TKey>(this UserManager<TUser, TKey> manager, string email) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
        { return manager.FindByEmailAsync(email).GetAwaiter().GetResult(); }
        public static IList<string> GetRoles<TUser, TKey>(this UserManager<TUser, TKey> manager, TKey userId) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
        { return manager.GetRolesAsync(userId).GetAwaiter().GetResult(); }
        public static IdentityResult AddToRole<TUser, TKey>(this UserManager<TUser, TKey> manager, TKey userId, string role) where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
        { return manager.AddToRoleAsync(userId, role).GetAwaiter().GetResult(); }
    }

    public class RoleManager<TRole, TKey> : IDisposable where TRole : class, IRole<TKey> where TKey : IEquatable<TKey>
    {
        public RoleManager(IRoleStore<TRole, TKey> store) { Store = store; }
        protected IRoleStore<TRole, TKey> Store { get; private set; }
        public virtual IQueryable<TRole> Roles { get { return Store.Roles; } }

        public void Dispose() { Store.Dispose(); }
    }

    public class RoleManager<TRole> : RoleManager<TRole, string> where TRole : class, IRole<string>
    {
        public RoleManager(IRoleStore<TRole, string> store) : base(store) { }
    }


    public static class IdentityExtensions
    {
        /// <summary>
        /// A null identity yields null here, whereas the library throws ArgumentNullException.
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            var claims = identity as ClaimsIdentity;
            var claim = claims == null ? null : claims.FindFirst(ClaimTypes.NameIdentifier);
            return claim == null ? null : claim.Value;
        }

        public static string GetUserName(this IIdentity identity) { return identity.Name; }
    }
}
