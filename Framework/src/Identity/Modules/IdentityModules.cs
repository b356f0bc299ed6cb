/*
 * Implements the identity interfaces over the Entity Framework IdentityContext. Every public
 * operation opens its own context through CreateContext, runs its query or change, saves, and
 * disposes the context in a using block, so a module holds no state between calls except the
 * factory. List queries pass through the shared Search helper, which applies an optional filter,
 * counts the matching rows and then takes one page. Local user passwords are stored as a PBKDF2
 * string in the form "iterations.salt.hash", which Hash writes and Verify parses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Identity.Data;
using Renlaza.Common.Interfaces;
using Renlaza.Common.Util;
using Renlaza.Common.Util.Expressions;

namespace Renlaza.Common.Identity
{
    /// <summary>
    /// Base de los módulos de identidad: cada operación usa su propio contexto de datos.
    /// </summary>
    public abstract class IdentityModuleBase
    {
        /// <summary>
        /// Supplied by the container; it is the only state a module keeps across calls.
        /// </summary>
        private readonly IDbContextFactory<IdentityContext> ContextFactory;

        protected IdentityModuleBase(IDbContextFactory<IdentityContext> contextFactory)
        {
            ContextFactory = contextFactory;
        }

        /// <summary>
        /// Returns a new context on each call, and the caller must dispose it.
        /// </summary>
        protected IdentityContext CreateContext()
        {
            return ContextFactory.Create();
        }

        /// <summary>
        /// Filtra, cuenta y pagina una consulta.
        /// </summary>
        protected static ListDataInfo<T> Search<T>(IQueryable<T> query, Expression<Func<T, bool>> expression, BasicSearchInfo pagination)
        {
            // A null filter leaves the query unfiltered, so every row is counted and paged.
            if (expression != null)
            {
                query = query.Where(expression);
            }

            // Count is taken on the filtered query before Paginate is applied, so it is the total
            // number of matches. For example, 45 matching rows give Count 45, while Data holds
            // only the page that Paginate selects from the pagination settings.
            return new ListDataInfo<T> { Count = query.Count(), Data = query.Paginate(pagination).ToList() };
        }
    }

    /// <summary>
    /// Módulo de usuarios.
    /// </summary>
    public class UserModule : IdentityModuleBase, IUser
    {
        /// <summary>
        /// Written into each new hash. Verify reads the count from the stored string, so changing
        /// this value affects only hashes created afterwards.
        /// </summary>
        private const int Iterations = 10000;

        public UserModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public UserInfo Create(UserInfo user, string password)
        {
            Validator.NotNull(user, nameof(user));
            Validator.NotNull(user.UserName, nameof(user.UserName));
            // An empty GuidLDAP marks a local user. Only local users must supply a password, and
            // only theirs is hashed here.
            if (string.IsNullOrEmpty(user.GuidLDAP))
            {
                Validator.NotNull(password, nameof(password));
                user.Password = Hash(password);
            }

            using (var context = CreateContext())
            {
                // Uses id 0 so that no existing row is excluded from the check. A name that
                // differs only in letter case from an existing one is rejected.
                CheckUserName(context, user.UserName, 0);
                // Resets the key so that Add inserts a new row instead of keeping an Id supplied
                // by the caller.
                user.Id = 0;
                context.Users.Add(user);
                context.SaveChanges();
            }

            return user;
        }

        public UserInfo Get(int id)
        {
            using (var context = CreateContext())
            {
                return context.Users.FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Obtiene un usuario por su nombre de usuario (sin distinguir mayúsculas); nulo si no existe.
        /// </summary>
        public UserInfo Get(string userName)
        {
            // Both sides are lower-cased, so "Admin" finds "admin". A null name is searched as an
            // empty string.
            var name = (userName ?? string.Empty).ToLower();
            using (var context = CreateContext())
            {
                return context.Users.FirstOrDefault(x => x.UserName.ToLower() == name);
            }
        }

        public UserInfo Update(UserInfo user, string password)
        {
            Validator.NotNull(user, nameof(user));
            Validator.NotNull(user.UserName, nameof(user.UserName));
            using (var context = CreateContext())
            {
                // The existing row is loaded so that only selected fields are overwritten; an
                // unknown Id throws UserNotFound.
                var stored = context.Users.FirstOrDefault(x => x.Id == user.Id) ?? throw new GeneralException("UserNotFound");
                // Passes the user's own Id so its current row is excluded, which allows renaming
                // "ana" to "Ana".
                CheckUserName(context, user.UserName, user.Id);
                // Only the fields copied below change. GuidLDAP, ProviderId, IsBuiltin and, in
                // most cases, Password keep their stored values.
                stored.UserName = user.UserName;
                stored.Name = user.Name;
                stored.Email = user.Email;
                stored.Phone1 = user.Phone1;
                stored.IsActive = user.IsActive;
                // The password changes only when a non-empty one is given and the stored user is
                // local; otherwise it is ignored without an error.
                if (!string.IsNullOrEmpty(password) && string.IsNullOrEmpty(stored.GuidLDAP))
                {
                    stored.Password = Hash(password);
                }

                context.SaveChanges();
                // Returns the tracked stored entity, not the argument, so the caller sees the
                // values that were saved.
                return stored;
            }
        }

        public ListDataInfo<UserInfo> Search(SearchExpression<UserInfo> search)
        {
            using (var context = CreateContext())
            {
                // The search may be null; the filter is then null and the same null is passed on
                // as pagination.
                return Search(context.Users, search?.Expression, search);
            }
        }

        /// <summary>
        /// Indica si la contraseña corresponde al resumen guardado del usuario.
        /// </summary>
        internal static bool Verify(UserInfo user, string password)
        {
            // A null user or an empty password hash yields one part, which is not the three
            // expected parts, so the check returns false.
            var parts = (user?.Password ?? string.Empty).Split('.');
            if (parts.Length != 3 || string.IsNullOrEmpty(password))
            {
                return false;
            }

            // The stored hash length decides how many bytes are derived, so a hash of any length
            // can be verified.
            var expected = Convert.FromBase64String(parts[2]);
            // The salt and the iteration count come from the stored string, parsed with the
            // invariant culture, which recreates the original derivation.
            using (var derive = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[1]), int.Parse(parts[0], CultureInfo.InvariantCulture)))
            {
                var actual = derive.GetBytes(expected.Length);
                // XORs each pair of bytes and ORs the results together. The result is zero only if
                // every byte matches, and every byte is examined even after the first difference.
                return actual.Select((x, i) => x ^ expected[i]).Aggregate(0, (a, b) => a | b) == 0;
            }
        }

        /// <summary>
        /// Resumen de la contraseña (PBKDF2 con sal): "iteraciones.sal.resumen".
        /// </summary>
        private static string Hash(string password)
        {
            // The constructor generates a random 16-byte salt.
            using (var derive = new Rfc2898DeriveBytes(password, 16, Iterations))
            {
                // Sixteen bytes of salt encode to 24 Base64 characters and 32 bytes of hash to 44,
                // giving "10000.", then 24 characters, ".", then 44 characters.
                return string.Join(".", Iterations.ToString(CultureInfo.InvariantCulture), Convert.ToBase64String(derive.Salt), Convert.ToBase64String(derive.GetBytes(32)));
            }
        }

        /// <summary>
        /// id is the user being saved, or 0 for a new one; it is excluded from the duplicate
        /// search.
        /// </summary>
        private static void CheckUserName(IdentityContext context, string userName, int id)
        {
            // userName must be non-null; both callers validate it before calling.
            var name = userName.ToLower();
            if (context.Users.Any(x => x.Id != id && x.UserName.ToLower() == name))
            {
                throw new GeneralException("UserNameAlreadyExists");
            }
        }
    }

    /// <summary>
    /// Módulo de roles.
    /// </summary>
    public class RoleModule : IdentityModuleBase, IRole
    {
        public RoleModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public ListDataInfo<RoleInfo> Search(SearchExpression<RoleInfo> search)
        {
            using (var context = CreateContext())
            {
                return Search(context.Roles, search?.Expression, search);
            }
        }

        public ListDataInfo<RoleInfo> GetByUser(int userId, Expression<Func<RoleInfo, bool>> expression, PaginationInfo pagination)
        {
            using (var context = CreateContext())
            {
                // Keeps only the roles that have a RoleAccess row for the user. The optional
                // filter and the paging are applied afterwards in Search.
                var roles = context.Roles.Where(r => context.RoleAccess.Any(a => a.UserId == userId && a.RoleId == r.Id));
                return Search(roles, expression, pagination);
            }
        }
    }

    /// <summary>
    /// Módulo de permisos: acceso de los usuarios a los roles.
    /// </summary>
    public class PermissionModule : IdentityModuleBase, IPermission
    {
        public PermissionModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public void AddAccess(RoleAccessInfo access)
        {
            Validator.NotNull(access, nameof(access));
            using (var context = CreateContext())
            {
                // Checks for the pair first so that AddAccess is idempotent. Only the two ids are
                // copied into a new entity, so the caller's object is never added to the context.
                if (!context.RoleAccess.Any(x => x.UserId == access.UserId && x.RoleId == access.RoleId))
                {
                    context.RoleAccess.Add(new RoleAccessInfo { UserId = access.UserId, RoleId = access.RoleId });
                    context.SaveChanges();
                }
            }
        }

        public void RemoveAccess(RoleAccessInfo access)
        {
            Validator.NotNull(access, nameof(access));
            using (var context = CreateContext())
            {
                // Removing a pair that does not exist does nothing and saves nothing.
                var stored = context.RoleAccess.FirstOrDefault(x => x.UserId == access.UserId && x.RoleId == access.RoleId);
                if (stored != null)
                {
                    context.RoleAccess.Remove(stored);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Permisos que otorgan los roles de un usuario.
        /// </summary>
        public List<PermissionInfo> GetByUser(int userId)
        {
            using (var context = CreateContext())
            {
                // Selects the permissions of every role the user holds. Each permission row
                // appears at most once, because the rows are filtered rather than joined, and the
                // list is sorted by name.
                return context.Permissions
                    .Where(p => context.RoleAccess.Any(a => a.UserId == userId && a.RoleId == p.RoleId))
                    .OrderBy(p => p.Name)
                    .ToList();
            }
        }
    }

    /// <summary>
    /// Módulo de proveedores de autenticación.
    /// </summary>
    public class AuthProviderModule : IdentityModuleBase, IAuthProvider
    {
        public AuthProviderModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public AuthProviderInfo Create(AuthProviderInfo provider)
        {
            Validator.NotNull(provider, nameof(provider));
            using (var context = CreateContext())
            {
                // Resets the key so that a new row is always inserted.
                provider.Id = 0;
                context.AuthProviders.Add(provider);
                context.SaveChanges();
            }

            return provider;
        }

        public AuthProviderInfo Update(AuthProviderInfo provider)
        {
            Validator.NotNull(provider, nameof(provider));
            // An Id of 0 means the provider was never saved, so it is created instead.
            if (provider.Id == 0)
            {
                return Create(provider);
            }

            using (var context = CreateContext())
            {
                // Checks that the row exists first, so an unknown Id fails with ProviderNotFound.
                if (!context.AuthProviders.Any(x => x.Id == provider.Id))
                {
                    throw new GeneralException("ProviderNotFound");
                }

                // Marks the whole entity as modified, so every mapped column, including null ones,
                // is overwritten with the values of this object.
                context.Entry(provider).State = EntityState.Modified;
                context.SaveChanges();
            }

            return provider;
        }

        public AuthProviderInfo Get(int id)
        {
            using (var context = CreateContext())
            {
                return context.AuthProviders.FirstOrDefault(x => x.Id == id);
            }
        }

        public List<AuthProviderInfo> Get(bool includeDisabled)
        {
            using (var context = CreateContext())
            {
                // With includeDisabled true every provider is returned; otherwise only the enabled
                // ones. Both are ordered by Id.
                return context.AuthProviders.Where(x => includeDisabled || x.Enabled).OrderBy(x => x.Id).ToList();
            }
        }

        public ListDataInfo<AuthProviderInfo> Search(SearchExpression<AuthProviderInfo> search)
        {
            using (var context = CreateContext())
            {
                return Search(context.AuthProviders, search?.Expression, search);
            }
        }
    }

    /// <summary>
    /// Módulo de configuraciones LDAP de los proveedores.
    /// </summary>
    public class LdapConfigurationModule : IdentityModuleBase, ILdapConfiguration
    {
        public LdapConfigurationModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public LdapConfigurationInfo Create(LdapConfigurationInfo config)
        {
            Validator.NotNull(config, nameof(config));
            using (var context = CreateContext())
            {
                config.Id = 0;
                context.LdapConfigurations.Add(config);
                context.SaveChanges();
            }

            return config;
        }

        public LdapConfigurationInfo Update(LdapConfigurationInfo config)
        {
            Validator.NotNull(config, nameof(config));
            using (var context = CreateContext())
            {
                // Has no existence check: the whole entity is written over the row with the same
                // Id.
                context.Entry(config).State = EntityState.Modified;
                context.SaveChanges();
            }

            return config;
        }

        public List<LdapConfigurationInfo> GetConfig(int providerId)
        {
            using (var context = CreateContext())
            {
                // LdapId holds the provider's Id, so this returns that provider's configurations
                // ordered by creation key.
                return context.LdapConfigurations.Where(x => x.LdapId == providerId).OrderBy(x => x.Id).ToList();
            }
        }
    }

    /// <summary>
    /// Módulo de programaciones de tareas.
    /// </summary>
    public class ScheduleModule : IdentityModuleBase, ISchedule
    {
        public ScheduleModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public ScheduleInfo Create(ScheduleInfo schedule)
        {
            Validator.NotNull(schedule, nameof(schedule));
            using (var context = CreateContext())
            {
                schedule.Id = 0;
                // Converts the dates to UTC before the entity is attached as Added, so the stored
                // values are in UTC.
                context.Entry(Utc(schedule)).State = EntityState.Added;
                context.SaveChanges();
            }

            return schedule;
        }

        public ScheduleInfo Get(int id)
        {
            using (var context = CreateContext())
            {
                return context.Schedules.FirstOrDefault(x => x.Id == id);
            }
        }

        public ScheduleInfo Update(ScheduleInfo schedule)
        {
            Validator.NotNull(schedule, nameof(schedule));
            using (var context = CreateContext())
            {
                // Writes the whole entity, after the same UTC conversion, over the row with its
                // Id.
                context.Entry(Utc(schedule)).State = EntityState.Modified;
                context.SaveChanges();
            }

            return schedule;
        }

        public void Delete(int id)
        {
            using (var context = CreateContext())
            {
                // Deleting an unknown Id does nothing.
                var schedule = context.Schedules.FirstOrDefault(x => x.Id == id);
                if (schedule != null)
                {
                    context.Schedules.Remove(schedule);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Las fechas se guardan en UTC.
        /// </summary>
        private static ScheduleInfo Utc(ScheduleInfo schedule)
        {
            // Only dates of Local kind are converted; Utc and Unspecified dates are kept as they
            // are. For example, 10:00 local time at UTC+2 becomes 08:00 UTC.
            schedule.StartDate = schedule.StartDate.Kind == DateTimeKind.Local ? schedule.StartDate.ToUniversalTime() : schedule.StartDate;
            // A null EndDate stays null.
            schedule.EndDate = schedule.EndDate?.Kind == DateTimeKind.Local ? schedule.EndDate.Value.ToUniversalTime() : schedule.EndDate;
            return schedule;
        }
    }

    /// <summary>
    /// Módulo de parámetros de las aplicaciones.
    /// </summary>
    public class SettingModule : IdentityModuleBase, ISetting
    {
        public SettingModule(IDbContextFactory<IdentityContext> contextFactory) : base(contextFactory)
        {
        }

        public T GetValue<T>(string name, ApplicationCode application = ApplicationCode.AML)
        {
            using (var context = CreateContext())
            {
                // Looks the setting up by name and application together. A missing row or an empty
                // value returns default(T), such as 0 for int or null for string.
                var value = context.Settings.FirstOrDefault(x => x.Name == name && x.Application == application)?.Value;
                // Uses the type's TypeDescriptor converter with the invariant culture, so "1.5"
                // reads as 1.5 whatever the thread culture is; text that cannot be converted
                // throws.
                return string.IsNullOrEmpty(value) ? default(T) : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
        }

        public void SetValue<T>(string name, ApplicationCode application, T value)
        {
            Validator.NotNull(name, nameof(name));
            using (var context = CreateContext())
            {
                // Updates the existing row or adds a new one, so each name and application pair
                // keeps a single value.
                var setting = context.Settings.FirstOrDefault(x => x.Name == name && x.Application == application);
                if (setting == null)
                {
                    setting = new SettingInfo { Name = name, Application = application };
                    context.Settings.Add(setting);
                }

                // Writes the value with the invariant culture to match the parsing in GetValue. A
                // null value is stored as an empty string and reads back as default(T).
                setting.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                context.SaveChanges();
            }
        }
    }
}
