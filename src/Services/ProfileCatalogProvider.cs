/*
 * Builds every embedded profile catalogue once, on the first access to any property, and hands out
 * those shared instances afterwards. Ensure checks a flag both before and inside a lock, so
 * concurrent first callers trigger only one load. Each catalogue loads inside its own try, so one
 * bad resource leaves only its own property null while the others still work.
 */
using Rhino;
using System;

namespace StructLab.Services
{
    /// <summary>
    /// Loads embedded catalogues once and exposes ready-to-use instances.
    /// </summary>
    public static class ProfileCatalogProvider
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Set only after all seven loads have been attempted, successful or not, so a failed
        /// catalogue is not retried later.
        /// </summary>
        private static bool _initialized;

        private static HeaProfileCatalog _hea;
        private static HebProfileCatalog _heb;
        private static HemProfileCatalog _hem;
        private static IpeProfileCatalog _ipe;
        private static RhsProfileCatalog _rhs;
        private static ShsProfileCatalog _shs;
        private static ChsProfileCatalog _chs;

        // Embedded resource names
        private const string RES_HEA = "StructLab.Data.HEA_catalogue.v1.json";
        private const string RES_HEB = "StructLab.Data.HEB_catalogue.v1.json";
        private const string RES_HEM = "StructLab.Data.HEM_catalogue.v1.json";
        private const string RES_IPE = "StructLab.Data.IPE_catalogue.v1.json";

        /// <summary>
        /// Each name must match the assembly's manifest resource name exactly.
        /// PrintEmbeddedResources lists the real names when a load reports that a resource was not
        /// found.
        /// </summary>
        private const string RES_RHS = "StructLab.Data.RHS_catalogue.v1.json";
        private const string RES_SHS = "StructLab.Data.SHS_catalogue.v1.json";
        private const string RES_CHS = "StructLab.Data.CHS_catalogue.v1.json";

        private static void Ensure()
        {
            if (_initialized) return;
            lock (_sync)
            {
                // The second check runs inside the lock, so a thread that waited while another
                // finished loading returns here without loading again.
                if (_initialized) return;

                // HEA
                try { _hea = new HeaProfileCatalog(RES_HEA); }
                catch (Exception ex) { RhinoApp.WriteLine("HEA catalog load failed: " + ex); }

                // HEB
                try { _heb = new HebProfileCatalog(RES_HEB); }
                catch (Exception ex) { RhinoApp.WriteLine("HEB catalog load failed: " + ex); }

                // HEM
                try { _hem = new HemProfileCatalog(RES_HEM); }
                catch (Exception ex) { RhinoApp.WriteLine("HEM catalog load failed: " + ex); }

                // IPE
                try { _ipe = new IpeProfileCatalog(RES_IPE); }
                catch (Exception ex) { RhinoApp.WriteLine("IPE catalog load failed: " + ex); }

                // RHS / SHS
                try { _rhs = new RhsProfileCatalog(RES_RHS); }
                catch (Exception ex) { RhinoApp.WriteLine("RHS catalog load failed: " + ex); }
                try { _shs = new ShsProfileCatalog(RES_SHS); }
                catch (Exception ex) { RhinoApp.WriteLine("SHS catalog load failed: " + ex); }

                // CHS
                try { _chs = new ChsProfileCatalog(RES_CHS); }
                catch (Exception ex) { RhinoApp.WriteLine("CHS catalog load failed: " + ex); }

                _initialized = true;
            }
        }

        /// <summary>
        /// Reports only whether HEA loaded; other families can be null even when this is true.
        /// </summary>
        public static bool IsAvailable { get { Ensure(); return _hea != null; } }
        /// <summary>
        /// Instance is the HEA catalogue. Each property returns null when its load failed, so
        /// callers need a null check.
        /// </summary>
        public static HeaProfileCatalog Instance { get { Ensure(); return _hea; } } // HEA

        public static HebProfileCatalog Heb { get { Ensure(); return _heb; } }
        public static HemProfileCatalog Hem { get { Ensure(); return _hem; } }
        public static IpeProfileCatalog Ipe { get { Ensure(); return _ipe; } }

        public static RhsProfileCatalog Rhs { get { Ensure(); return _rhs; } }
        public static ShsProfileCatalog Shs { get { Ensure(); return _shs; } }
        public static ChsProfileCatalog Chs { get { Ensure(); return _chs; } }

        // Optional diagnostics helper
        public static void PrintEmbeddedResources()
        {
            // Lists the names without calling Ensure, so it works even when catalogue loading has
            // failed.
            var names = EmbeddedResourceLoader.ListResourceNames();
            RhinoApp.WriteLine("Embedded resources:");
            for (int i = 0; i < names.Length; i++)
                RhinoApp.WriteLine(" - " + names[i]);
        }
    }
}
