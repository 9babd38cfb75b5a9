/*
 * Contract for writing JSON to disk and reading it back, either as raw strings or as objects of
 * type T. The async writes return a string, and GetJsonDirectoryInfo exposes the directory as a
 * DirectoryInfo.
 */
using System.IO;
using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IFileService
    {
        void WriteJsonToDisk(string fileName, string jsonContents);

        Task<string> WriteJsonToDiskAsync<T>(string fileName, T dto);

        Task<string> WriteJsonToDiskAsync(string fileName, string jsonContents);

        Task<T> ReadDiskToJsonAsync<T>(string fileName);

        Task<string> ReadDiskToJsonAsync(string fileName);

        DirectoryInfo GetJsonDirectoryInfo();
    }
}
