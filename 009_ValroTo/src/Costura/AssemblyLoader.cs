/*
 * Resolves assembly loads the runtime cannot satisfy by serving copies embedded as manifest
 * resources in the executing assembly. Attach hooks ResolveAssembly onto the current AppDomain's
 * AssemblyResolve event. Each request is first checked against a cache of names already known to
 * fail, then matched against assemblies already loaded, and only then looked up in the
 * name-to-resource tables filled by the static constructor. Resources ending in .compressed are
 * inflated into memory before Assembly.Load, and a matching symbol resource is loaded alongside
 * when one exists. The two tables are written only in the static constructor, while the failure
 * cache is shared across threads under its own lock.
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
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can fire on several threads at once.
        /// </summary>
        private static object nullCacheLock = new object();

        /// <summary>
        /// Keyed by the full requested display name (e.Name) and holds names that no embedded
        /// resource could satisfy, so later requests return null at once. Values are never read;
        /// only the presence of a key matters.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercased simple name to the manifest resource name of its assembly image. For
        /// satellite requests the key is prefixed by the culture name plus a dot.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        /// <summary>
        /// Uses the same key scheme as assemblyNames but maps to symbol (.pdb) resources; only one
        /// entry is registered.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Stays 0 until Attach first runs, then becomes 1. It is swapped atomically so the handler
        /// is added only once.
        /// </summary>
        private static int isAttached;

        /// <summary>
        /// Keys here are already lowercase, matching the ToLowerInvariant lookup in
        /// ReadFromEmbeddedResources.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("bouncycastle.crypto", "costura.bouncycastle.crypto.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("crypto", "costura.crypto.dll.compressed");
            assemblyNames.Add("de.pdfsharp.charting.resources", "costura.de.pdfsharp.charting.resources.dll.compressed");
            assemblyNames.Add("de.pdfsharp.resources", "costura.de.pdfsharp.resources.dll.compressed");
            assemblyNames.Add("itextsharp", "costura.itextsharp.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("memorymappedfilemanager", "costura.memorymappedfilemanager.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
            assemblyNames.Add("pdfsharp.charting", "costura.pdfsharp.charting.dll.compressed");
            assemblyNames.Add("pdfsharp", "costura.pdfsharp.dll.compressed");
            assemblyNames.Add("pkcs11interop", "costura.pkcs11interop.dll.compressed");
            assemblyNames.Add("valroto.client.api", "costura.valroto.client.api.dll.compressed");
            symbolNames.Add("valroto.client.api", "costura.valroto.client.api.pdb.compressed");
            assemblyNames.Add("valroto.signer.core", "costura.valroto.signer.core.dll.compressed");
            assemblyNames.Add("valroto.utils", "costura.valroto.utils.dll.compressed");
            assemblyNames.Add("xfinium.pdf.win", "costura.xfinium.pdf.win.dll.compressed");
        }

        private static string CultureToString(CultureInfo culture)
        {
            // A null culture maps to an empty string, so it compares equal to the invariant
            // culture, whose Name is also empty.
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                AssemblyName assemblyName = assembly.GetName();
                // Matches on simple name and culture only, case-insensitively. Version and public
                // key token are ignored, so any loaded version with the same name satisfies the
                // request.
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            // Reads 81920 bytes at a time until Read returns 0, which marks the end of the stream.
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullName)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            // Compressed resources are inflated fully into a MemoryStream rewound to position 0,
            // so the caller gets a seekable stream with a known Length. The resource and deflate
            // streams are disposed before returning. Other names return the raw resource stream,
            // or null when no such resource exists.
            if (fullName.EndsWith(".compressed"))
            {
                using (Stream stream = executingAssembly.GetManifestResourceStream(fullName))
                {
                    using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        CopyTo(deflateStream, memoryStream);
                        memoryStream.Position = 0L;
                        return memoryStream;
                    }
                }
            }
            return executingAssembly.GetManifestResourceStream(fullName);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string fullName;
            // A name absent from the table yields null rather than an exception, and callers treat
            // that as not embedded.
            if (resourceNames.TryGetValue(name, out fullName))
            {
                return LoadStream(fullName);
            }
            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from stream.Length, so the stream must be seekable; the
            // MemoryStream from LoadStream satisfies this.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Example: a request for "PdfSharp.resources, Culture=de" becomes the key
            // "de.pdfsharp.resources", which matches a registered entry. With a neutral culture
            // the key is just the lowercased simple name.
            string name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }
            byte[] rawAssembly;
            using (Stream stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }
                rawAssembly = ReadStream(stream);
            }
            // The symbol lookup uses the same key. When no symbol resource exists, the assembly is
            // loaded from its bytes alone.
            using (Stream stream2 = LoadStream(symbolNames, name))
            {
                if (stream2 != null)
                {
                    byte[] rawSymbolStore = ReadStream(stream2);
                    return Assembly.Load(rawAssembly, rawSymbolStore);
                }
            }
            return Assembly.Load(rawAssembly);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // Short-circuits names that already failed, skipping both the scan of loaded
                // assemblies and the resource lookups.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            AssemblyName requestedAssemblyName = new AssemblyName(e.Name);
            // Prefers an assembly already in the AppDomain, so an embedded copy is not loaded a
            // second time.
            Assembly assembly = ReadExistingAssembly(requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }
            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Recorded before the fallback below, so later requests for this exact display
                    // name return null from the cache without retrying.
                    nullCache[e.Name] = true;
                }
                // Retargetable references are handed to Assembly.Load with the requested name as a
                // last attempt.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }
            return assembly;
        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and subscribes;
            // repeated calls do nothing.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
