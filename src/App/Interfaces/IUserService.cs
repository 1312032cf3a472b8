/*
 * Contract for listing users, filtered by active state, and getting the current user.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Interfaces
{
    public interface IUserService
    {
        List<IUser> GetAllUsers(bool IsActive = true);
        IUser GetCurrentUser();
    }
}
