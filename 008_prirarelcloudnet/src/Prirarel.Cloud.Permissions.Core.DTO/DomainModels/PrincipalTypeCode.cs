/*
 * Identifies a principal kind: unspecified, a user or a client.
 */
namespace Prirarel.Cloud.Permissions.Core.DTO.DomainModels
{
    public enum PrincipalTypeCode
    {
        Unspecified = 0,
        User = 1,
        Client = 2,
    }
}
