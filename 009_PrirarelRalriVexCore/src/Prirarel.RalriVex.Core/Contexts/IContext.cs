using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Contexts
{
    /// <summary>
    /// A context the program holds as one instance and initializes once the user is signed in.
    /// </summary>
    public interface IContext
    {
        Task InitializeAsync();
    }
}
