// A stand-in for Prism's IPlatformInitializer, written for this project: the platform head's
// chance to register its own types before the app's RegisterTypes.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
