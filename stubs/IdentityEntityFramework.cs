// Stands in for Microsoft.AspNet.Identity.EntityFramework (not served here): IdentityUser, IdentityRole,
// IdentityUserRole, UserStore, RoleStore and IdentityDbContext.
// IdentityDbContext is ALSO the stand-in for the database server: its Set<T>() hands out in-memory sets
// (MemoryDatabase.cs) kept for the life of the process, so no EF provider or database is ever reached.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUserRole
    {
        public virtual string UserId { get; set; }
        public virtual string RoleId { get; set; }
    }

    public class IdentityUser : IUser<string>
    {
        public IdentityUser() { Id = Guid.NewGuid().ToString(); Roles = new List<IdentityUserRole>(); }
        public IdentityUser(string userName) : this() { UserName = userName; }
        public virtual string Id { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Email { get; set; }
        public virtual bool EmailConfirmed { get; set; }
        public virtual string PasswordHash { get; set; }
        public virtual string SecurityStamp { get; set; }
        public virtual string PhoneNumber { get; set; }
        public virtual bool PhoneNumberConfirmed { get; set; }
        public virtual bool TwoFactorEnabled { get; set; }
        public virtual DateTime? LockoutEndDateUtc { get; set; }
        public virtual bool LockoutEnabled { get; set; }
        public virtual int AccessFailedCount { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; private set; }
    }

    public class IdentityRole : IRole<string>
    {
        public IdentityRole() { Id = Guid.NewGuid().ToString(); Users = new List<IdentityUserRole>(); }
        public IdentityRole(string roleName) : this() { Name = roleName; }
        public string Id { get; set; }
        public string Name { get; set; }
        public virtual ICollection<IdentityUserRole> Users { get; private set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        int changes;
        public IdentityDbContext() : this("DefaultConnection") { }
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString) { }
        /// <summary>
        /// The throwIfV1Schema argument is ignored here; the library's constructor throws when it
        /// is true and the database still holds the V1 Identity schema, a check this in-memory
        /// context has nothing to run against.
        /// </summary>
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema) : base(nameOrConnectionString) { }

        public virtual IDbSet<TUser> Users { get; set; }
        public virtual IDbSet<IdentityRole> Roles { get; set; }

        public override DbSet<TEntity> Set<TEntity>() { return new MemorySet<TEntity>(n => changes += n); }

        // Returns the rows added or removed through this context since its last SaveChanges (edits are not counted).
        public override int SaveChanges()
        {
            int n = changes + MemoryStore.Save();
            changes = 0;
            return n;
        }

    }

    public class UserStore<TUser> : IUserStore<TUser> where TUser : IdentityUser
    {
        public UserStore(DbContext context) { Context = context; }
        public DbContext Context { get; private set; }
        IQueryable<TUser> Users { get { return Context.Set<TUser>(); } }

        /// <summary>
        /// A null user is passed on to the set, where MemoryStore skips it, so nothing is added and
        /// no error is raised; the library's UserStore throws ArgumentNullException for a null
        /// user.
        /// </summary>
        public Task CreateAsync(TUser user) { Context.Set<TUser>().Add(user); return Task.FromResult(Context.SaveChanges()); }
        public Task UpdateAsync(TUser user) { return Task.FromResult(Context.SaveChanges()); }
        public Task<TUser> FindByIdAsync(string userId) { return Task.FromResult(Users.FirstOrDefault(u => u.Id == userId)); }
        public Task<TUser> FindByNameAsync(string userName) { return Task.FromResult(Users.FirstOrDefault(u => u.UserName != null && u.UserName.ToUpper() == (userName ?? "").ToUpper())); }
        public Task<TUser> FindByEmailAsync(string email) { return Task.FromResult(Users.FirstOrDefault(u => u.Email != null && u.Email.ToUpper() == (email ?? "").ToUpper())); }

        public Task<IList<string>> GetRolesAsync(TUser user)
        {
            var ids = user.Roles.Select(r => r.RoleId).ToList();
            return Task.FromResult<IList<string>>(Context.Set<IdentityRole>().Where(r => ids.Contains(r.Id)).Select(r => r.Name).ToList());
        }

        public Task AddToRoleAsync(TUser user, string roleName)
        {
            var role = Context.Set<IdentityRole>().FirstOrDefault(r => r.Name.ToUpper() == roleName.ToUpper());
            if (role == null) throw new InvalidOperationException(string.Format("Role {0} does not exist.", roleName));
            var link = new IdentityUserRole { UserId = user.Id, RoleId = role.Id };
            user.Roles.Add(link);
            role.Users.Add(link);
            return Task.FromResult(Context.SaveChanges());
        }

        public void Dispose() { }
    }

    public class RoleStore<TRole> : IRoleStore<TRole, string> where TRole : IdentityRole
    {
        public RoleStore(DbContext context) { Context = context; }
        public DbContext Context { get; private set; }
        public IQueryable<TRole> Roles { get { return Context.Set<TRole>(); } }
        public void Dispose() { }
    }
}
