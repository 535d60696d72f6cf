// Stand-in for ASP.NET Identity's UserManager (Microsoft.AspNet.Identity): the calls the web application
// makes, done synchronously against the UserStore's context, with salted PBKDF2 password hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.EntityFramework;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success { get { return new IdentityResult { Succeeded = true, Errors = new string[0] }; } }

        public static IdentityResult Failed(params string[] errors)
        {
            return new IdentityResult { Succeeded = false, Errors = errors };
        }
    }

    public class PasswordHasher
    {
        /// <summary>
        /// Returns base64 of a 16-byte salt followed by a 32-byte PBKDF2 key made with 10,000
        /// iterations. The library's hasher puts a format byte first and uses 1,000 iterations, so
        /// hashes made by one are not accepted by the other.
        /// </summary>
        public string HashPassword(string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return Convert.ToBase64String(salt.Concat(Odvod(password, salt)).ToArray());
        }

        public bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null || password == null) return false;
            var data = Convert.FromBase64String(hashedPassword);
            return data.Skip(16).SequenceEqual(Odvod(password, data.Take(16).ToArray()));
        }

        private static byte[] Odvod(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000)) return pbkdf2.GetBytes(32);
        }
    }

    public class UserManager<TUser> : IDisposable where TUser : IdentityUser
    {
        private readonly UserStore<TUser> _store;

        public UserManager(UserStore<TUser> store)
        {
            _store = store;
        }

        public PasswordHasher PasswordHasher { get; set; } = new PasswordHasher();

        private System.Data.Entity.DbSet<TUser> Users { get { return _store.Context.Set<TUser>(); } }

        public Task<TUser> FindByNameAsync(string userName)
        {
            return Task.FromResult(Users.FirstOrDefault(u => u.UserName == userName));
        }

        public TUser FindByEmail(string email)
        {
            return Users.FirstOrDefault(u => u.Email == email);
        }

        public TUser FindById(string userId)
        {
            return Users.FirstOrDefault(u => u.Id == userId);
        }

        /// <summary>The user with this name and password, or null.</summary>
        public TUser Find(string userName, string password)
        {
            var user = FindByNameAsync(userName).Result;
            return user != null && PasswordHasher.VerifyHashedPassword(user.PasswordHash, password) ? user : null;
        }

        public IdentityResult Create(TUser user, string password)
        {
            // No user or password validators run here. The library's Create first runs
            // UserValidator and PasswordValidator and can fail on them.
            if (Users.Any(u => u.UserName == user.UserName)) return IdentityResult.Failed("Name " + user.UserName + " is already taken.");
            user.PasswordHash = PasswordHasher.HashPassword(password);
            user.SecurityStamp = Guid.NewGuid().ToString();
            Users.Add(user);
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult Update(TUser user)
        {
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult Delete(TUser user)
        {
            user.Roles.ToList().ForEach(r => _store.Context.Set<IdentityUserRole>().Remove(r));
            Users.Remove(user);
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult AddToRole(string userId, string role)
        {
            var user = FindById(userId);
            if (user.Roles.Any(r => r.RoleName == role)) return IdentityResult.Failed("User already in role.");
            user.Roles.Add(new IdentityUserRole { UserId = userId, RoleName = role });
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult RemoveFromRole(string userId, string role)
        {
            var user = FindById(userId);
            var userRole = user.Roles.FirstOrDefault(r => r.RoleName == role);
            if (userRole == null) return IdentityResult.Failed("User is not in role.");
            _store.Context.Set<IdentityUserRole>().Remove(userRole);
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        public IdentityResult UpdateSecurityStamp(string userId)
        {
            FindById(userId).SecurityStamp = Guid.NewGuid().ToString();
            _store.Context.SaveChanges();
            return IdentityResult.Success;
        }

        /// <summary>
        /// Empty, unlike the library's UserManager, whose Dispose also disposes its store.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class IdentityExtensions
    {
        /// <summary>The NameIdentifier claim that the sign-in put on the request.</summary>
        public static string GetUserId(this IIdentity identity)
        {
            var claimsIdentity = identity as ClaimsIdentity;
            return claimsIdentity == null ? null : claimsIdentity.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }
    }
}
