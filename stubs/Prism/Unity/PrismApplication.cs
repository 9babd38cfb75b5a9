// Stands in for Prism (Prism.Unity.Wpf): Prism.Unity.PrismApplication, a PrismApplicationBase on the Unity container.
using Prism.Ioc;

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }
}
