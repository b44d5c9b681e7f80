/*
 * Builds the ASP.NET Identity managers from an OWIN context. ApplicationUserManager.Create puts a
 * user store over the EFDbContext held in that context. It then sets the user's validation,
 * lockout, two-factor, messaging and token policies. ApplicationSignInManager.Create takes that
 * user manager from the same context, so the user manager factory must be registered first.
 * ApplicationRoleManager puts its role store over the same EFDbContext.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Owin;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;

namespace WebPublico.WebUI
{
    /// <summary>
    /// The constructor only passes the store to the base class, so a manager built any other way
    /// than Create has none of these policies.
    /// </summary>
    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        public ApplicationUserManager(IUserStore<ApplicationUser> store) : base(store)
        {
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            // Reuses the EFDbContext already stored in the OWIN context, so the store shares that
            // context instead of opening its own.
            var manager = new ApplicationUserManager(new UserStore<ApplicationUser>(context.Get<EFDbContext>()));
            // Configure validation logic for usernames
            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };

            // Configure validation logic for passwords
            manager.PasswordValidator = new PasswordValidator
            {
                RequiredLength = 6,
                RequireNonLetterOrDigit = false,
                RequireDigit = false,
                RequireLowercase = false,
                RequireUppercase = false,
            };

            // Configure user lockout defaults
            manager.UserLockoutEnabledByDefault = true;
            // Lockout is on for new users, and five failed attempts lock the account for five
            // minutes.
            manager.DefaultAccountLockoutTimeSpan = TimeSpan.FromMinutes(5);
            manager.MaxFailedAccessAttemptsBeforeLockout = 5;

            // Register two factor authentication providers. This application uses Phone and Emails as a step of receiving a code for verifying the user
            // You can write your own provider and plug it in here.
            manager.RegisterTwoFactorProvider("Phone Code", new PhoneNumberTokenProvider<ApplicationUser>
            {
                MessageFormat = "Your security code is {0}"
            });
            // These names are the keys that two-factor code generation and verification use to
            // find a provider, so callers must pass exactly "Phone Code" or "Email Code".
            manager.RegisterTwoFactorProvider("Email Code", new EmailTokenProvider<ApplicationUser>
            {
                Subject = "Security Code",
                BodyFormat = "Your security code is {0}"
            });
            // The two-factor providers above send their codes through these services.
            manager.EmailService = new EmailService();
            manager.SmsService = new SmsService();
            var dataProtectionProvider = options.DataProtectionProvider;
            // With no data protection provider in the options, UserTokenProvider stays unset and
            // the manager cannot create tokens such as password reset tokens.
            if (dataProtectionProvider != null)
            {
                // Tokens are protected under this purpose name and only verify with a protector
                // created for the same purpose.
                manager.UserTokenProvider = 
                    new DataProtectorTokenProvider<ApplicationUser>(dataProtectionProvider.Create("ASP.NET Identity"));
            }
            return manager;
        }
    }

    // Configure the application sign-in manager which is used in this application.
    public class ApplicationSignInManager : SignInManager<ApplicationUser, string>
    {
        public ApplicationSignInManager(ApplicationUserManager userManager, IAuthenticationManager authenticationManager)
            : base(userManager, authenticationManager)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor accepts an ApplicationUserManager.
        /// </summary>
        public override Task<System.Security.Claims.ClaimsIdentity> CreateUserIdentityAsync(ApplicationUser user)
        {
            return user.GenerateUserIdentityAsync((ApplicationUserManager)UserManager);
        }

        public static ApplicationSignInManager Create(IdentityFactoryOptions<ApplicationSignInManager> options, IOwinContext context)
        {
            // Gets the user manager already created for this request and the authentication
            // manager of the same context.
            return new ApplicationSignInManager(context.GetUserManager<ApplicationUserManager>(), context.Authentication);
        }
    }

    public class ApplicationRoleManager : RoleManager<ApplicationRole>
    {
        public ApplicationRoleManager(IRoleStore<ApplicationRole,string> roleStore)
            : base(roleStore)
        {
        }

        /// <summary>
        /// Needs an EFDbContext already stored in the OWIN context, just like the user manager.
        /// </summary>
        public static ApplicationRoleManager Create(IdentityFactoryOptions<ApplicationRoleManager> options, IOwinContext context)
        {
            return new ApplicationRoleManager(new RoleStore<ApplicationRole>(context.Get<EFDbContext>()));
        }
    }

    

}
