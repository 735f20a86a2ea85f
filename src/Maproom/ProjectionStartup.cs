/*
 * Loads the DotSpatial.Projections library from a resource embedded in this assembly when the
 * runtime fails to find it by the usual lookup.
 */
using System;
using System.IO;
using System.Reflection;

namespace SyviMex.Maproom
{
    public class ProjectionStartup
    {
        /// <summary>
        /// The handler is registered when the type is first touched, so ProjectionStartup must be
        /// used before any code that needs the library runs.
        /// </summary>
        static ProjectionStartup()
        {
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
        }

        private static Assembly DotSpatialProjections;

        private static System.Reflection.Assembly AssemblyResolver(object sender, ResolveEventArgs args)
        {
            // Other failed lookups get null, leaving them to other resolvers or to the normal load
            // failure.
            if (new AssemblyName(args.Name).Name != "DotSpatial.Projections") return null;
            if (DotSpatialProjections != null) return DotSpatialProjections;
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            string[] Names = executingAssembly.GetManifestResourceNames();

            foreach (string Name in Names)
            {
                // Prints each embedded resource name on the first load.
                Console.WriteLine(Name);
            }

            // Only a failed lookup of DotSpatial.Projections gets here, and the library is loaded
            // once; a missing resource makes stream null and throws.
            string resourceName = "SyviMex.Maproom.DotSpatial.Projections.dll";
            using (System.IO.Stream stream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                byte[] assemblyBytes = new byte[stream.Length];
                stream.Read(assemblyBytes, 0, assemblyBytes.Length);
                DotSpatialProjections = Assembly.Load(assemblyBytes);
                return DotSpatialProjections;
            }
        }
    }
}
