// Stands in for Microsoft.Owin.Host.SystemWeb (not served here): an IHttpModule (register it in Web.config as
// "Microsoft.Owin.Host.SystemWeb.OwinHttpModule, WebPublico.WebUI") that runs the Startup class once, gives each
// request its IOwinContext (HttpContext.GetOwinContext()), makes the CreatePerOwinContext objects per request,
// reads the sign-in cookie into HttpContext.User and turns a 401 into a redirect to the cookie's LoginPath.
// The cookie holds the identity's claims protected with System.Web.Security.MachineKey.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class OwinHttpModule : IHttpModule
    {
        static readonly object sync = new object();
        static AppBuilder app;
        internal static readonly IDataProtectionProvider DataProtection = new MachineKeyDataProtectionProvider();

        internal class AppBuilder : IAppBuilder
        {
            public AppBuilder() { Properties = new Dictionary<string, object>(); }
            public IDictionary<string, object> Properties { get; private set; }
            public IEnumerable<CookieAuthenticationOptions> Cookies
            {
                get { object l; return Properties.TryGetValue(CookieAuthenticationExtensions.CookiesKey, out l) ? (List<CookieAuthenticationOptions>)l : new List<CookieAuthenticationOptions>(); }
            }
        }

        // Built once from the class named Startup with a public Configuration(IAppBuilder).
        internal static AppBuilder App
        {
            get
            {
                lock (sync)
                {
                    if (app != null) return app;
                    Type[] types;
                    try { types = typeof(OwinHttpModule).Assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    // This finds Startup only by class name within this assembly, ignoring any
                    // OwinStartup attribute or owin:AppStartup setting the real host honours; with
                    // no match, First throws InvalidOperationException.
                    var startup = types.First(t => t.Name == "Startup" && t.GetMethod("Configuration", new[] { typeof(IAppBuilder) }) != null);
                    var built = new AppBuilder();
                    startup.GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(Activator.CreateInstance(startup), new object[] { built });
                    return app = built;
                }
            }
        }

        public void Init(HttpApplication application)
        {
            var unused = App;
            application.PostAuthenticateRequest += (s, e) => Authenticate(((HttpApplication)s).Context);
            application.EndRequest += (s, e) => Challenge(((HttpApplication)s).Context);
        }

        static void Authenticate(HttpContext context)
        {
            foreach (var options in App.Cookies.Where(o => o.AuthenticationMode == AuthenticationMode.Active))
            {
                // Unlike the real cookie middleware, this never calls Provider.OnValidateIdentity
                // and never renews the cookie; the first Active options whose cookie reads set the
                // user.
                var identity = CookieAuthenticationManager.Read(context.Request.Cookies[CookieAuthenticationManager.Name(options)], options);
                if (identity == null) continue;
                context.User = new ClaimsPrincipal(identity);
                Thread.CurrentPrincipal = context.User;
                return;
            }
        }

        static void Challenge(HttpContext context)
        {
            var options = App.Cookies.FirstOrDefault(o => o.AuthenticationMode == AuthenticationMode.Active && o.LoginPath.HasValue);
            if (context.Response.StatusCode != 401 || options == null) return;
            context.Response.ClearContent();
            context.Response.Redirect(VirtualPathUtility.ToAbsolute("~" + options.LoginPath.Value) + "?ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl), false);
        }

        public void Dispose() { }
    }

    internal class MachineKeyDataProtectionProvider : IDataProtectionProvider
    {
        class Protector : IDataProtector
        {
            public string[] Purposes;
            public byte[] Protect(byte[] userData) { return MachineKey.Protect(userData, Purposes); }
            public byte[] Unprotect(byte[] protectedData) { return MachineKey.Unprotect(protectedData, Purposes); }
        }

        public IDataProtector Create(params string[] purposes) { return new Protector { Purposes = purposes }; }
    }

    internal class OwinContext : IOwinContext
    {
        public OwinContext(HttpContextBase context)
        {
            Environment = new Dictionary<string, object>();
            Authentication = new CookieAuthenticationManager(context);
        }

        public IAuthenticationManager Authentication { get; private set; }
        public IDictionary<string, object> Environment { get; private set; }

        public T Get<T>(string key)
        {
            object value, factory;
            // The real context only reads Environment, where middleware has put the per-request
            // objects; this builds one on the first Get from a factory in the app's Properties and
            // caches it.
            if (!Environment.TryGetValue(key, out value) && OwinHttpModule.App.Properties.TryGetValue(AppBuilderExtensions.FactoryPrefix + key, out factory))
                Environment[key] = value = ((Func<IOwinContext, object>)factory)(this);
            return value == null ? default(T) : (T)value;
        }

        public IOwinContext Set<T>(string key, T value) { Environment[key] = value; return this; }
    }

    // Signs in by writing the cookie of the cookie options named by the identity's AuthenticationType
    // straight into the response, so it goes out even when the action redirects.
    internal class CookieAuthenticationManager : IAuthenticationManager
    {
        readonly HttpContextBase context;
        public CookieAuthenticationManager(HttpContextBase context) { this.context = context; }

        public ClaimsPrincipal User { get { return context.User as ClaimsPrincipal; } }

        internal static string Name(CookieAuthenticationOptions options) { return options.CookieName ?? ".AspNet." + options.AuthenticationType; }

        static byte[] Protect(string text, CookieAuthenticationOptions o) { return MachineKey.Protect(Encoding.UTF8.GetBytes(text), "Cookie", o.AuthenticationType); }

        // Cookie text: expiry ticks (UTC), then one "type\tvalue" line per claim.
        internal static ClaimsIdentity Read(HttpCookie cookie, CookieAuthenticationOptions options)
        {
            if (cookie == null || string.IsNullOrEmpty(cookie.Value)) return null;
            try
            {
                var lines = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookie.Value), "Cookie", options.AuthenticationType)).Split('\n');
                if (new DateTime(long.Parse(lines[0]), DateTimeKind.Utc) < DateTime.UtcNow) return null;
                var claims = lines.Skip(1).Select(l => l.Split(new[] { '\t' }, 2)).Select(p => new Claim(p[0], p[1]));
                return new ClaimsIdentity(claims, options.AuthenticationType, ClaimTypes.Name, ClaimTypes.Role);
            }
            catch (Exception) { return null; }
        }

        public void SignIn(params ClaimsIdentity[] identities) { SignIn(new AuthenticationProperties(), identities); }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities)
            {
                var options = OwinHttpModule.App.Cookies.FirstOrDefault(o => o.AuthenticationType == identity.AuthenticationType);
                if (options == null) continue;
                var expires = DateTime.UtcNow + options.ExpireTimeSpan;
                var text = expires.Ticks + string.Concat(identity.Claims.Select(c => "\n" + c.Type + "\t" + c.Value));
                var cookie = new HttpCookie(Name(options), HttpServerUtility.UrlTokenEncode(Protect(text, options))) { HttpOnly = true, Path = "/" };
                if (properties.IsPersistent) cookie.Expires = expires.ToLocalTime();
                context.Response.Cookies.Set(cookie);
            }
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var options in OwinHttpModule.App.Cookies.Where(o => authenticationTypes.Length == 0 || authenticationTypes.Contains(o.AuthenticationType)))
                if (context.Request.Cookies[Name(options)] != null)
                    context.Response.Cookies.Set(new HttpCookie(Name(options), "") { Path = "/", Expires = DateTime.Now.AddYears(-1) });
        }

        /// <summary>
        /// Both arguments are ignored and only the status becomes 401; the redirect happens at
        /// EndRequest, for the first Active options that have a LoginPath.
        /// </summary>
        public void Challenge(AuthenticationProperties properties, params string[] authenticationTypes) { context.Response.StatusCode = 401; }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        const string Key = "owin.Environment.Context";

        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var owin = context.Items[Key] as IOwinContext;
            // Where the real extension throws because no OWIN environment is in Items, this
            // creates a context and keeps it there for the rest of the request.
            if (owin == null) context.Items[Key] = owin = new Microsoft.Owin.Host.SystemWeb.OwinContext(context);
            return owin;
        }

        public static IOwinContext GetOwinContext(this HttpContext context) { return new HttpContextWrapper(context).GetOwinContext(); }
    }
}
