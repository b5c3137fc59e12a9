/*
 * Reads text resources built into the executing assembly and lists their manifest names for
 * troubleshooting.
 */
using System;
using System.IO;
using System.Reflection;

namespace StructLab.Services
{
    /// <summary>Simple helper to read embedded text resources.</summary>
    internal static class EmbeddedResourceLoader
    {
        public static string ReadText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream stream = asm.GetManifestResourceStream(resourceName))
            {
                // An unknown name yields a null stream, so failing here with the name turns a
                // silent miss into a clear error.
                if (stream == null)
                    throw new InvalidOperationException("Resource not found: " + resourceName);
                // StreamReader honours a byte-order mark and otherwise reads the stream as UTF-8.
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        // Diagnostics: List all embedded resources (useful when troubleshooting)
        public static string[] ListResourceNames()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceNames();
        }
    }
}
