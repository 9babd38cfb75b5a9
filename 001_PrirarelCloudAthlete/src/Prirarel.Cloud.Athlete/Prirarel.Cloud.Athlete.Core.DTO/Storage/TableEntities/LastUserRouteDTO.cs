/*
 * Pairs a user with a route string. The parameterless constructor leaves both null, and the other
 * sets both.
 */
namespace Prirarel.Cloud.Athlete.Core.Storage.TableEntities
{
    public class LastUserRouteDTO
    {
        public LastUserRouteDTO()
        {
        }

        public LastUserRouteDTO(string user, string route)
        {
            User = user;
            Route = route;
        }
        public string User { get; set; }
        public string Route { get; set; }
    }
}
