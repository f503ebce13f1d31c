// Stand-in for XLabs' IoC resolver and device phone service: the platform (the stand-in phone) registers instances.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public static class Resolver
    {
        /// <summary>
        /// Instances sit in this map; XLabs' Resolver instead resolves through the container given
        /// to SetResolver.
        /// </summary>
        private static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        public static void Register<T>(T instance) where T : class
        {
            lock (Instances)
            {
                Instances[typeof(T)] = instance;
            }
        }

        public static T Resolve<T>() where T : class
        {
            lock (Instances)
            {
                return Instances.TryGetValue(typeof(T), out var instance) ? (T)instance : null;
            }
        }
    }
}

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        Services.IPhoneService PhoneService { get; }
    }
}

namespace XLabs.Platform.Services
{
    public interface IPhoneService
    {
        void DialNumber(string number);
    }
}
