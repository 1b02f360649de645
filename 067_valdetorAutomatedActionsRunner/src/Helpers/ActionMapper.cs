/*
 * Turns database user records into UserDto objects and bundles them with a notebook list into one
 * ValdetorActionData; Map relies on MapUser for the user conversion.
 */
using System.Collections.Generic;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Actions;
using valdetor.Engine.Blocks;

namespace valdetor.AutomatedActions.Runner.Helpers;

public static class ActionMapper
{
    /// <summary>
    /// Produces one UserDto per user in enumeration order, so an empty sequence gives an empty
    /// list.
    /// </summary>
    public static List<UserDto> MapUser(IEnumerable<TblUser> users)
    {
        List<UserDto> userDtoList = new List<UserDto>();

        foreach (var user in users)
        {
            var currentUser= new UserDto
            {
                UserId = user.UserId,
                Disabled = user.Disabled,
                DisplayName = user.DisplayName,
                Email = user.Emails,
                RoleName = user.Role.Name,
            };
            userDtoList.Add(currentUser);
        }
        return userDtoList;
    }

    internal static ValdetorActionData Map(List<ValdetorNotebook> notebooks, TblUser[] tenantUsers)
    {
        return new ValdetorActionData
            {
                NotebookList = notebooks,
                UserList = ActionMapper.MapUser(tenantUsers)
            };
    }
}
