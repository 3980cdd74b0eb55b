using System;
using System.IO;
using System.Reflection;

namespace App
{
    /// <summary>
    /// Loading this class hooks assembly and resource resolution, so an assembly stored as a
    /// resource inside this one can be loaded. Touch exists only to force that load.
    /// </summary>
    internal sealed class EmbeddedAssemblyLoader
    {
        private static readonly Assembly resourceAssembly;

        /// <summary>
        /// The handlers are registered before Assembly.Load, so that load can be satisfied by
        /// OnAssemblyResolve.
        /// </summary>
        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnAssemblyResolve);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
            EmbeddedAssemblyLoader.resourceAssembly = Assembly.Load(resourceName);
        }

        public EmbeddedAssemblyLoader()
        {
        }

        /// <summary>
        /// Empty on purpose: calling it makes the runtime run the static constructor.
        /// </summary>
        internal static void Touch()
        {
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
            // Only requests whose name begins with the simple name plus '&' are served. Others get
            // null so the runtime keeps searching.
            if (!args.Name.StartsWith(resourceName))
            {
                return null;
            }
            Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
            byte[] rawAssembly = ResourceDecoder.DecodeResource(97L, stream);
            return Assembly.Load(rawAssembly);
        }

        private static string GetResourceName(Assembly assembly)
        {
            string name = assembly.FullName;
            int index = name.IndexOf(',');
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }
            return name + '&';
        }

        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            // Returns null while the embedded assembly is not loaded.
            if (EmbeddedAssemblyLoader.resourceAssembly == null)
            {
                return EmbeddedAssemblyLoader.resourceAssembly;
            }
            // The match is exact and case-sensitive. Resources not in the embedded assembly fall
            // through to null.
            string[] names = EmbeddedAssemblyLoader.resourceAssembly.GetManifestResourceNames();
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == args.Name)
                {
                    return EmbeddedAssemblyLoader.resourceAssembly;
                }
            }
            return null;
        }
    }
}
