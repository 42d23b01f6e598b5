// A stand-in for Prism's container registry, written for this project: what RegisterTypes
// fills; the generic forms are in ContainerRegistryExtensions.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register(Type from, Type to);

        void RegisterSingleton(Type from, Type to);

        void RegisterInstance(Type type, object instance);
    }
}
