/*
 * Lists the storage backends to choose from: Azure Table or SQL.
 */
namespace Prirarel.Cloud.Permissions.Core.DTO.Storage
{
    public enum StorageType
    {
        AzureTable,
        Sql
    }
}
