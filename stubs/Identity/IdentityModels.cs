// Stand-in for ASP.NET Identity's Entity Framework store (Microsoft.AspNet.Identity.EntityFramework):
// users and their roles kept in two tables through EF.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public IdentityUser()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }
        [StringLength(256)]
        [Index(IsUnique = true)]
        public string UserName { get; set; }
        [StringLength(256)]
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityStamp { get; set; }
        public virtual ICollection<IdentityUserRole> Roles { get; set; } = new List<IdentityUserRole>();
    }

    public class IdentityUserRole
    {
        [Key, Column(Order = 0)]
        public string UserId { get; set; }
        /// <summary>
        /// Roles are kept by name, with no roles table. The library's IdentityUserRole holds a
        /// RoleId that points into an AspNetRoles table.
        /// </summary>
        [Key, Column(Order = 1)]
        public string RoleName { get; set; }
    }

    public class IdentityDbContext<TUser> : DbContext where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        public virtual DbSet<TUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TUser>().ToTable("AspNetUsers");
            modelBuilder.Entity<IdentityUserRole>().ToTable("AspNetUserRoles");
            modelBuilder.Entity<TUser>().HasMany(u => u.Roles).WithRequired().HasForeignKey(r => r.UserId);
        }
    }

    public class UserStore<TUser> : IDisposable where TUser : IdentityUser
    {
        public UserStore(DbContext context)
        {
            Context = context;
        }

        public DbContext Context { get; private set; }

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
