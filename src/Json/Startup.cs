using System;
using System.IO;
using System.Reflection;

namespace SyviMex.Json {
    /// <summary>
    /// The static constructor runs on first use of Startup. The handler must be hooked up before
    /// any code touches a Newtonsoft type.
    /// </summary>
    public class Startup {
        /*
         *  REFERENCE:
         * https://www.codeproject.com/Articles/528178/Load-DLL-From-Embedded-Resource-2
         * 
         *  REASON:
         * I want a standalone Map Room executable, and I want to use Newtonsoft Json Deserializer.
         * 
         * Solution outline:
         * Include Newtonsoft dll as embedded resource in MapRoom executable.
         * When trying to use(the first time), the dll will be loaded and used from memory.
         * 
         * Other interesting points:
         * https://stackoverflow.com/questions/1477922/customize-dll-load-order-for-net-app
         */
        static Startup() {
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
        }
        static Assembly newtonsoftLib;
        /// <summary>
        /// Answers a failed lookup of Newtonsoft.Json with the embedded library, loaded once; any
        /// other name is left to the other handlers. A missing resource makes the stream null.
        /// </summary>
        static Assembly AssemblyResolver(object sender, ResolveEventArgs args) {
            if (new AssemblyName(args.Name).Name != "Newtonsoft.Json") return null;
            if (newtonsoftLib != null) return newtonsoftLib;
            Assembly execAssembly = Assembly.GetExecutingAssembly();
            string resourceFile = "SyviMex.Maproom.Newtonsoft.Json.dll";
            Stream manifestResourceStream = execAssembly.GetManifestResourceStream(resourceFile);
            byte[] buffer = new byte[manifestResourceStream.Length];
            // A single Read call is relied on to fill the whole buffer.
            manifestResourceStream.Read(buffer, 0, buffer.Length);
            manifestResourceStream.Dispose();
            newtonsoftLib = Assembly.Load(buffer);
            return newtonsoftLib;
        }

    }
}
