/*
 * Resolves assembly load requests from resources embedded in the running assembly. Attach hooks
 * ResolveAssembly into the current AppDomain's AssemblyResolve event once. Each request is first
 * matched against assemblies already loaded, then looked up by short name in the resource tables.
 * A ".compressed" resource is Deflate-inflated into memory and loaded with its symbol file when
 * one exists. Names that fail are recorded in a shared cache, so later requests for them return
 * null at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can fire on several threads; the other two
        /// tables are written only in the static constructor.
        /// </summary>
        static object nullCacheLock = new object();
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Maps the lowercase short name used as the lookup key to the resource names of the
        /// library and its symbols.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("connection", "costura.connection.dll.compressed");
            symbolNames.Add("connection", "costura.connection.pdb.compressed");
        }

        /// <summary>
        /// Gives an empty string for a null culture, so two neutral names compare equal below.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
                return "";

            return culture.Name;
        }

        /// <summary>
        /// Matches by simple name and culture only, both compared case-insensitively, and ignores
        /// version and public key.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var an = a.GetName();

                if (string.Equals(an.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(CultureToString(an.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return a;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                destination.Write(buffer, 0, read);
        }

        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // A compressed resource is inflated fully into a MemoryStream rewound to 0; the caller
            // owns and disposes the returned stream.
            if (fullName.EndsWith(".compressed"))
            {
                using (var input = executingAssembly.GetManifestResourceStream(fullName))
                using (var decompressStream = new DeflateStream(input, CompressionMode.Decompress))
                {
                    var output = new MemoryStream();
                    CopyTo(decompressStream, output);
                    output.Position = 0;

                    return output;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // The key is the lowercase simple name, prefixed by the culture name for satellite
            // assemblies, matching the keys added in the static constructor. A neutral request for
            // connection uses the key "connection".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            // Symbols are optional; without a matching entry the assembly is loaded from its bytes
            // alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                    return null;
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

            // A miss is cached under the full requested name, and retargetable names get one plain
            // Assembly.Load attempt instead.
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

        static int isAttached;
        public static void Attach()
        {
            // Interlocked.Exchange makes any second call return early, so the handler is never
            // added twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
                return;

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
