/*
 * Converts a boolean to a principal kind: true gives User, false gives Client, never Unspecified.
 */
namespace Prirarel.Cloud.Permissions.Core.DTO.DomainModels
{
    public static class PrincipalTypeCodeExtensions
    {
        public static PrincipalTypeCode ToPrincipalTypeCode(this bool isUser)
        {
            return isUser ? PrincipalTypeCode.User : PrincipalTypeCode.Client;
        }
    }
}
