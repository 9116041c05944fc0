using System;
using System.Collections.Concurrent;

namespace Layui.Core.Resources
{
    /// <summary>
    /// Keeps the resources it is given and disposes them when the process exits.
    /// </summary>
    public static class ResourceManager
    {
        private static readonly ConcurrentBag<IDisposable> _resources = new ConcurrentBag<IDisposable>();

        static ResourceManager()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                foreach (var resource in _resources)
                {
                    try { resource.Dispose(); } catch { }
                }
            };
        }

        /// <summary>
        /// 登记资源，进程退出时释放
        /// </summary>
        public static void Track(IDisposable resource)
        {
            if (resource != null) _resources.Add(resource);
        }
    }
}
