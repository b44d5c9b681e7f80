// Stands in for the OWIN packages (not served here): Owin (IAppBuilder), Microsoft.Owin (IOwinContext, PathString),
// Microsoft.Owin.Security (IAuthenticationManager, AuthenticationProperties, data protection) and
// Microsoft.Owin.Security.Cookies (cookie options and UseCookieAuthentication). Only what the site calls;
// the System.Web host that runs them is in OwinHttpModule.cs.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;

namespace Owin
{
    // The stand-in's app builder only records what Startup registers, in Properties.
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class CookieAuthenticationExtensions
    {
        internal const string CookiesKey = "stub.CookieOptions";

        /// <summary>
        /// Unlike the real extension, which adds cookie middleware to the pipeline, this only
        /// appends the options to a list kept in Properties under CookiesKey.
        /// </summary>
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            object list;
            if (!app.Properties.TryGetValue(CookiesKey, out list)) app.Properties[CookiesKey] = list = new List<CookieAuthenticationOptions>();
            ((List<CookieAuthenticationOptions>)list).Add(options);
            return app;
        }
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        /// <summary>
        /// Takes any string, unlike Microsoft.Owin, whose PathString throws ArgumentException when
        /// a non-empty value does not start with a slash.
        /// </summary>
        public PathString(string value) : this() { Value = value; }
        public string Value { get; private set; }
        public bool HasValue { get { return !string.IsNullOrEmpty(Value); } }
        public override string ToString() { return Value ?? ""; }
    }

    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        IDictionary<string, object> Environment { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }
}

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode { Active, Passive }

    public class AuthenticationProperties
    {
        public AuthenticationProperties() { Dictionary = new Dictionary<string, string>(); }
        public IDictionary<string, string> Dictionary { get; private set; }
        /// <summary>
        /// RedirectUri and IsPersistent are plain properties here and do not appear in Dictionary,
        /// whereas the real class stores both as entries of it.
        /// </summary>
        public string RedirectUri { get; set; }
        public bool IsPersistent { get; set; }
    }

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignIn(params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
    }
}

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider { IDataProtector Create(params string[] purposes); }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public CookieAuthenticationOptions() { AuthenticationType = "Cookies"; ExpireTimeSpan = TimeSpan.FromDays(14); }
        public string AuthenticationType { get; set; }
        public AuthenticationMode AuthenticationMode { get; set; }
        public string CookieName { get; set; }
        public PathString LoginPath { get; set; }
        public TimeSpan ExpireTimeSpan { get; set; }
        public CookieAuthenticationProvider Provider { get; set; }
    }

    public class CookieAuthenticationProvider
    {
        public Func<CookieValidateIdentityContext, Task> OnValidateIdentity { get; set; }
    }

    public class CookieValidateIdentityContext
    {
        public ClaimsIdentity Identity { get; set; }
    }
}
