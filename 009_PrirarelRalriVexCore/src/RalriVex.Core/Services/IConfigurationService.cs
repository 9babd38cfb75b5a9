/*
 * Contract for choosing among the Environment values listed in Environments, and for reading the
 * current one either directly or as a task.
 */
namespace Prirarel.RalriVex.Core.Services
{
    using System.Threading.Tasks;
    using Prirarel.RalriVex.Core.Models;
    using Environment = Models.Environment;

    public interface IConfigurationService
    {
        Environment[] Environments { get; }

        Environment CurrentEnvironment { get; }

        Task<Environment> CurrentEnvironmentAsync();

        void SetEnvironment(string environment);

        void SetEnvironment(Environment environment);
    }
}
