using System;
using System.Collections.Generic;

namespace Alvario.Modules.Core
{
    /// <summary>
    /// Holds the registered modules, each under the type it was registered with.
    /// </summary>
    public static class ModuleManager
    {
        private static readonly Dictionary<Type, IModule> modules = new Dictionary<Type, IModule>();

        /// <summary>
        /// Registering under a type that is already registered replaces the earlier module.
        /// </summary>
        public static void RegisterModule<T>(T module) where T : class, IModule
        {
            modules[typeof(T)] = module;
            module.OnRegister();
        }

        /// <summary>
        /// Looks up the module registered under T first, then any module that is a T, so a module
        /// registered under its interface is found by its class too. Null when there is none.
        /// </summary>
        public static T GetModule<T>() where T : class, IModule
        {
            IModule module;
            if (modules.TryGetValue(typeof(T), out module))
            {
                return module as T;
            }

            foreach (var registered in modules.Values)
            {
                T found = registered as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Disposes every module and forgets them all.
        /// </summary>
        public static void UnregisterAllModules()
        {
            var registered = new List<IModule>(modules.Values);
            modules.Clear();
            foreach (var module in registered)
            {
                module.Dispose();
            }
        }

        public static void OnFinishLoading()
        {
            foreach (var module in new List<IModule>(modules.Values))
            {
                module.OnGameInitialized();
            }
        }
    }
}
