/*
 * Wraps IOperationService to read front users: the full list, optionally only those with an open
 * session, and the logged-in user.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Services
{
    public class UserService : IUserService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly IAppCache _cache;
        
        public UserService(
            ILogger logger,
            IOperationService operationService,
            IAppCache cache)
        {
            _logger = logger;
            _cache = cache;
            _operationService = operationService;
        }

        /// <summary>
        /// With IsActive true (the default) only users whose IsSessionOpen is set are kept; false
        /// returns every user the operation service gives.
        /// </summary>
        public List<IUser> GetAllUsers(bool IsActive = true)
        {
            var users = _operationService.GetUsers();
            return IsActive ? users.Where(q => q.IsSessionOpen).ToList() : users.ToList();
        }
        public IUser GetCurrentUser()
        {
            return _operationService.GetCurrentUser();
        }

    }
}
