// Stands in for Microsoft.AspNet.Identity.Owin (not served here): SignInManager, SignInStatus,
// IdentityFactoryOptions, DataProtectorTokenProvider, SecurityStampValidator, the IOwinContext
// Get<T>/GetUserManager extensions and the IAppBuilder extensions (CreatePerOwinContext, the sign-in cookies).
using System;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity.Owin
{
    public enum SignInStatus { Success, LockedOut, RequiresVerification, Failure }

    public class IdentityFactoryOptions<T>
    {
        public IDataProtectionProvider DataProtectionProvider { get; set; }
    }

    public static class OwinContextExtensions
    {
        internal static string KeyOf(Type t) { return "AspNet.Identity.Owin:" + t.AssemblyQualifiedName; }
        public static T Get<T>(this IOwinContext context) { return context.Get<T>(KeyOf(typeof(T))); }
        public static TManager GetUserManager<TManager>(this IOwinContext context) { return context.Get<TManager>(); }
    }

    public static class SecurityStampValidator
    {
        // The stand-in does not re-check security stamps: the returned callback does nothing.
        public static Func<CookieValidateIdentityContext, Task> OnValidateIdentity<TManager, TUser>(TimeSpan validateInterval, Func<TManager, TUser, Task<ClaimsIdentity>> regenerateIdentity)
        {
            return context => Task.FromResult(0);
        }
    }

    // Tokens: the protected text "ticks|userId|purpose|securityStamp", valid for TokenLifespan.
    public class DataProtectorTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
    {
        public DataProtectorTokenProvider(IDataProtector protector) { Protector = protector; TokenLifespan = TimeSpan.FromDays(1); }
        public IDataProtector Protector { get; private set; }
        public TimeSpan TokenLifespan { get; set; }

        public Task<string> GenerateAsync(string purpose, UserManager<TUser, string> manager, TUser user)
        {
            var text = string.Join("|", DateTime.UtcNow.Ticks, user.Id, purpose, user.SecurityStamp);
            return Task.FromResult(Convert.ToBase64String(Protector.Protect(Encoding.UTF8.GetBytes(text))));
        }

        public Task<bool> ValidateAsync(string purpose, string token, UserManager<TUser, string> manager, TUser user)
        {
            try
            {
                var parts = Encoding.UTF8.GetString(Protector.Unprotect(Convert.FromBase64String(token))).Split(new[] { '|' }, 4);
                return Task.FromResult(new DateTime(long.Parse(parts[0])) + TokenLifespan >= DateTime.UtcNow
                    && parts[1] == user.Id && parts[2] == purpose && parts[3] == (user.SecurityStamp ?? ""));
            }
            catch (Exception) { return Task.FromResult(false); }
        }
    }

    public class SignInManager<TUser, TKey> : IDisposable where TUser : class, IUser<TKey> where TKey : IEquatable<TKey>
    {
        public SignInManager(UserManager<TUser, TKey> userManager, IAuthenticationManager authenticationManager)
        {
            UserManager = userManager;
            AuthenticationManager = authenticationManager;
            AuthenticationType = DefaultAuthenticationTypes.ApplicationCookie;
        }

        public UserManager<TUser, TKey> UserManager { get; set; }
        public IAuthenticationManager AuthenticationManager { get; set; }
        public string AuthenticationType { get; set; }

        public virtual Task<ClaimsIdentity> CreateUserIdentityAsync(TUser user) { return UserManager.CreateIdentityAsync(user, AuthenticationType); }

        /// <summary>
        /// The rememberBrowser flag is ignored here; the library's SignInAsync also signs in a
        /// two-factor remember-browser identity when it is true.
        /// </summary>
        public virtual async Task SignInAsync(TUser user, bool isPersistent, bool rememberBrowser)
        {
            var identity = await CreateUserIdentityAsync(user);
            AuthenticationManager.SignOut(DefaultAuthenticationTypes.ExternalCookie, DefaultAuthenticationTypes.TwoFactorCookie);
            AuthenticationManager.SignIn(new AuthenticationProperties { IsPersistent = isPersistent }, identity);
        }

        public virtual async Task<SignInStatus> PasswordSignInAsync(string userName, string password, bool isPersistent, bool shouldLockout)
        {
            var user = await UserManager.FindByNameAsync(userName);
            if (user == null) return SignInStatus.Failure;
            if (user.LockoutEnabled && user.LockoutEndDateUtc > DateTime.UtcNow) return SignInStatus.LockedOut;
            if (await UserManager.CheckPasswordAsync(user, password))
            {
                user.AccessFailedCount = 0;
                await UserManager.UpdateAsync(user);
                if (user.TwoFactorEnabled) return SignInStatus.RequiresVerification;
                await SignInAsync(user, isPersistent, false);
                return SignInStatus.Success;
            }
            if (shouldLockout && user.LockoutEnabled)
            {
                if (++user.AccessFailedCount >= UserManager.MaxFailedAccessAttemptsBeforeLockout)
                {
                    user.LockoutEndDateUtc = DateTime.UtcNow + UserManager.DefaultAccountLockoutTimeSpan;
                    user.AccessFailedCount = 0;
                }
                await UserManager.UpdateAsync(user);
                if (user.LockoutEndDateUtc > DateTime.UtcNow) return SignInStatus.LockedOut;
            }
            return SignInStatus.Failure;
        }

        public void Dispose() { }
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        internal const string FactoryPrefix = "stub.PerContext:";

        // Registers a factory; the host makes one instance per request on first Get.
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class
        {
            Func<IOwinContext, object> factory = context => createCallback(new IdentityFactoryOptions<T> { DataProtectionProvider = Microsoft.Owin.Host.SystemWeb.OwinHttpModule.DataProtection }, context);
            app.Properties[FactoryPrefix + OwinContextExtensions.KeyOf(typeof(T))] = factory;
            return app;
        }

        static void UseSignInCookie(IAppBuilder app, string authenticationType, TimeSpan expires)
        {
            app.UseCookieAuthentication(new CookieAuthenticationOptions { AuthenticationType = authenticationType, AuthenticationMode = AuthenticationMode.Passive, ExpireTimeSpan = expires });
        }

        /// <summary>
        /// Unlike the library, which also makes this type the app's default sign-in-as
        /// authentication type, this only registers the passive cookie, with the same five-minute
        /// lifetime.
        /// </summary>
        public static void UseExternalSignInCookie(this IAppBuilder app, string externalAuthenticationType) { UseSignInCookie(app, externalAuthenticationType, TimeSpan.FromMinutes(5)); }
        public static void UseTwoFactorSignInCookie(this IAppBuilder app, string authenticationType, TimeSpan expires) { UseSignInCookie(app, authenticationType, expires); }
        public static void UseTwoFactorRememberBrowserCookie(this IAppBuilder app, string authenticationType) { UseSignInCookie(app, authenticationType, TimeSpan.FromDays(14)); }
    }
}
