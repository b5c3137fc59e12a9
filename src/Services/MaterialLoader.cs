/*
 * Picks a .rmtl file from the Materials folder beside the plug-in assembly by name and turns it
 * into a document material, returning that material's table index. File choice tries an exact
 * normalized name before a token score. Import always secures a gray material first, then loads
 * the file as a RenderMaterial, adds it to the document and writes its simulated classic material
 * into a named slot. Render-content calls go through reflection, so a missing member leaves the
 * gray result in place. Errors are logged to the command line instead of thrown, apart from a null
 * document.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace StructLab.Services
{
    /// <summary>
    /// Resolves .rmtl render materials from the Materials folder next to the plug-in assembly.
    /// Prefers native RenderMaterial (Rhino 8) and also adds a simulated Material.
    /// Falls back to Neutral Gray.
    /// </summary>
    public static class MaterialLoader
    {
        /// <summary>
        /// Returns a full path or null. Null means there is no folder, no .rmtl files or no
        /// positive score, or that an exception was caught and logged.
        /// </summary>
        public static string FindBestRmtlPath(string materialName)
        {
            try
            {
                var asmPath = Assembly.GetExecutingAssembly().Location;
                var baseDir = Path.GetDirectoryName(asmPath);
                // Without a directory there is no Materials folder to look in.
                if (string.IsNullOrEmpty(baseDir)) return null;

                var materialsDir = Path.Combine(baseDir, "Materials");
                if (!Directory.Exists(materialsDir)) return null;

                var files = Directory.GetFiles(materialsDir, "*.rmtl", SearchOption.TopDirectoryOnly);
                if (files == null || files.Length == 0) return null;

                // With no name, the first file whose name contains "steel" in any case is chosen;
                // if there is none, the first file returned.
                if (string.IsNullOrWhiteSpace(materialName))
                    return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).IndexOf("steel", StringComparison.OrdinalIgnoreCase) >= 0) ?? files[0];

                // Tokens are normalized words; for example "S355 Steel" gives "s355" and "steel".
                var tokens = Tokenize(materialName);

                // An exact match after normalization wins outright, so the name "brushed-steel"
                // picks Brushed_Steel.rmtl.
                foreach (var f in files)
                {
                    var baseName = Normalize(Path.GetFileNameWithoutExtension(f));
                    if (baseName == Normalize(materialName))
                        return f;
                }

                string best = null;
                int bestScore = -1;
                foreach (var f in files)
                {
                    var baseName = Path.GetFileNameWithoutExtension(f);
                    int sc = Score(baseName, tokens);
                    // Strict greater-than keeps the earliest file among equal scores.
                    if (sc > bestScore)
                    {
                        bestScore = sc;
                        best = f;
                    }
                }

                // A positive score can come from the category bonuses in Score alone: for "oak", a
                // file "Glulam_Spruce" scores 1 and is returned. Only a best score of zero yields
                // null.
                return bestScore > 0 ? best : null;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Material lookup failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the index of the classic material to assign. renderMaterialId stays Guid.Empty
        /// unless a render material named key was found or added. Only a null doc throws; failures
        /// inside the import step are logged and give the gray index.
        /// </summary>
        public static int EnsureFromRmtl(RhinoDoc doc, string materialName, string rmtlPath, out Guid renderMaterialId)
        {
            if (doc == null) throw new ArgumentNullException(nameof(doc));
            renderMaterialId = Guid.Empty;

            // 1) Baseline gray
            int grayIndex = EnsureNeutralGray(doc, materialName);

            // A blank or missing path stops here with the gray material, which callers can still
            // assign.
            if (string.IsNullOrWhiteSpace(rmtlPath) || !File.Exists(rmtlPath))
                return grayIndex;

            // The key names both the render material and the classic material; with no material
            // name it is the file name without its extension.
            string key = !string.IsNullOrWhiteSpace(materialName) ? materialName.Trim() : Path.GetFileNameWithoutExtension(rmtlPath);

            // When materialName is non-blank, the gray material made above already has the same
            // trimmed name. The lookup inside this block then finds it, and the later steps
            // overwrite that gray entry instead of adding a second material.
            try
            {
                // 2) Look up an existing classic material with the same key
                int idx = doc.Materials.Find(key, true);

                // 3) Try render material native path (Rhino 8)
                //    This is best-effort and guarded by reflection to avoid API name drift.
                var rmat = TryLoadRenderMaterialFromFile(rmtlPath);
                // If the file could not be loaded as a RenderMaterial, nothing below runs and the
                // gray index is returned.
                if (rmat != null)
                {
                    // Set name if hook exists
                    try { rmat.Name = key; } catch { }

                    // Add to doc if not present
                    var existingRm = FindRenderMaterialByName(doc, key);
                    // Adding is skipped when a render material with this name is already in the
                    // document, so repeated calls reuse it.
                    if (existingRm == null)
                    {
                        // A true result only means an AddToDocument method was invoked; the lookup
                        // after this block decides whether the material is really in the table.
                        if (!TryAddRenderMaterialToDocument(doc, rmat))
                        {
                            // last resort: attempt RenderMaterialTable.Add variants
                            // we don't know exact signature; best effort with guarded try/catch
                            var tbl = doc.RenderMaterials;

                            // common in some builds: Add(RenderMaterial rmat)
                            var miAdd = tbl.GetType()
                                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                .FirstOrDefault(m => m.Name == "Add"
                                                     && m.GetParameters().Length == 1
                                                     && typeof(RenderMaterial).IsAssignableFrom(m.GetParameters()[0].ParameterType));

                            // The Guid returned by Add survives only if the later lookup by name
                            // fails. A non-Guid return or an exception leaves Guid.Empty.
                            if (miAdd != null)
                            {
                                try
                                {
                                    var addedObj = miAdd.Invoke(tbl, new object[] { rmat });
                                    renderMaterialId = (addedObj is Guid g) ? g : Guid.Empty;
                                }
                                catch
                                {
                                    renderMaterialId = Guid.Empty;
                                }
                            }
                        }

                        // after attempting add, fetch again
                        existingRm = FindRenderMaterialByName(doc, key);
                    }

                    // The id of the material actually found in the table takes priority over any
                    // value returned by Add.
                    if (existingRm != null)
                    {
                        renderMaterialId = existingRm.Id;
                    }

                    // 4) Add a classic material (simulated) linked to render material
                    int plasticIndex = idx;
                    // A negative index means no classic material has this key yet, so an empty one
                    // is added to receive the simulated properties.
                    if (plasticIndex < 0)
                    {
                        var m = new Material { Name = key };
                        plasticIndex = doc.Materials.Add(m);
                    }

                    // If that Add also failed, control falls through to the gray index.
                    if (plasticIndex >= 0)
                    {
                        // Try to simulate from RenderMaterial
                        var sim = TrySimulateClassic(existingRm ?? rmat);
                        // mat is committed only on the fallback path below. When simulation
                        // succeeds, the sim object replaces the whole entry instead.
                        var mat = doc.Materials[plasticIndex];

                        // Tie render instance id if API exposes it
                        try
                        {
                            // The id is linked only when one was obtained, and setter exceptions
                            // are ignored.
                            if (renderMaterialId != Guid.Empty)
                                mat.RenderMaterialInstanceId = renderMaterialId;
                        }
                        catch { }

                        // The simulated material replaces the entry at plasticIndex wholesale. It
                        // first gets the key and render id so the slot keeps its name and link.
                        if (sim != null)
                        {
                            // Copy basic properties if sim is a Material
                            try
                            {
                                try { sim.Name = key; } catch { }
                                try { if (renderMaterialId != Guid.Empty) sim.RenderMaterialInstanceId = renderMaterialId; } catch { }
                                doc.Materials.Modify(sim, plasticIndex, true);
                                return plasticIndex;
                            }
                            catch (Exception ex)
                            {
                                // After a failed copy, the code continues to the diffuse fallback
                                // rather than returning gray.
                                RhinoApp.WriteLine("Material simulation copy failed: " + ex.Message);
                            }
                        }

                        // Fallback: ensure a non-transparent Diffuse as last resort
                        if (mat.DiffuseColor.IsEmpty || mat.DiffuseColor.A == 0)
                            mat.DiffuseColor = Color.FromArgb(180, 180, 180);

                        // Commits the fallback, where the diffuse was forced to RGB 180,180,180
                        // only if it was empty or fully transparent.
                        doc.Materials.Modify(mat, plasticIndex, true);
                        return plasticIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the import path, including the reflection calls, is logged and
                // the gray index is returned.
                RhinoApp.WriteLine("Material import failed: " + ex.Message);
            }

            // If anything failed, keep the gray
            return grayIndex;
        }

        // ----------------------------
        // Helpers
        // ----------------------------

        private static bool TryAddRenderMaterialToDocument(RhinoDoc doc, RenderMaterial rmat)
        {
            // Finds a public instance method whose name contains AddToDocument and takes a single
            // RhinoDoc, so differently prefixed variants still match. An exception from the call
            // gives false.
            try
            {
                var t = rmat.GetType();

                // Try AddToDocument(RhinoDoc)
                var mi = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                          .FirstOrDefault(m => m.Name.IndexOf("AddToDocument", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                               m.GetParameters().Length == 1 &&
                                               m.GetParameters()[0].ParameterType == typeof(RhinoDoc));

                if (mi != null)
                {
                    // The invoked method's own return value is ignored.
                    mi.Invoke(rmat, new object[] { doc });
                    return true;
                }
            }
            catch { }
            return false;
        }

        private static int EnsureNeutralGray(RhinoDoc doc, string materialName)
        {
            // With a non-blank name the gray material takes that name, so it and EnsureFromRmtl's
            // key refer to the same slot.
            string name = string.IsNullOrWhiteSpace(materialName) ? "Neutral Gray" : materialName.Trim();

            int idx = doc.Materials.Find(name, true);
            // Reusing an existing material by name keeps repeated calls from filling the table
            // with copies.
            if (idx >= 0) return idx;

            var m = new Material
            {
                Name = name,
                DiffuseColor = Color.FromArgb(180, 180, 180),
                SpecularColor = Color.FromArgb(80, 80, 80)
            };

            // This index becomes grayIndex, the value EnsureFromRmtl returns whenever import does
            // not complete.
            return doc.Materials.Add(m);
        }

        private static RenderMaterial TryLoadRenderMaterialFromFile(string path)
        {
            // Try static factory
            try
            {
                // Scans the public static methods on RenderContent for names containing fromfile
                // in any case. It takes the first one that accepts one string and yields a
                // RenderMaterial.
                var baseType = typeof(RenderContent);
                var methods = baseType.GetMethods(BindingFlags.Public | BindingFlags.Static);

                foreach (var mi in methods)
                {
                    var nm = mi.Name.ToLowerInvariant();
                    if (nm.Contains("fromfile") || nm.Contains("loadfromfile") || nm.Contains("createfromfile"))
                    {
                        var ps = mi.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType == typeof(string))
                        {
                            // The try encloses the whole loop, so an exception from this call ends
                            // the scan and later candidates are not tried.
                            var obj = mi.Invoke(null, new object[] { path });
                            if (obj is RenderMaterial rm) return rm;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("RenderMaterial load reflection failed: " + ex.Message);
            }

            return null;
        }

        private static RenderMaterial FindRenderMaterialByName(RhinoDoc doc, string name)
        {
            try
            {
                // A linear scan by name that ignores case; null entries are skipped and any
                // exception is treated as not found.
                int count = doc.RenderMaterials.Count;
                for (int i = 0; i < count; i++)
                {
                    var rm = doc.RenderMaterials[i];
                    if (rm == null) continue;
                    if (string.Equals(rm.Name, name, StringComparison.InvariantCultureIgnoreCase))
                        return rm;
                }
            }
            catch { }
            return null;
        }

        private static Material TrySimulateClassic(RenderMaterial rmat)
        {
            if (rmat == null) return null;

            // 1) Attempt SimulateMaterial() method
            try
            {
                // A parameterless method named like SimulateMaterial is tried first. The property
                // is consulted only when no such method exists or it returns a non-Material.
                var t = rmat.GetType();
                var mi = t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                          .FirstOrDefault(m => m.Name.IndexOf("SimulateMaterial", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                               m.GetParameters().Length == 0 &&
                                               typeof(Material).IsAssignableFrom(m.ReturnType));

                if (mi != null)
                {
                    var sim = mi.Invoke(rmat, null);
                    if (sim is Material m) return m;
                }

                // 2) Attempt properties: SimulatedMaterial / Simulate etc.
                var pi = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                          .FirstOrDefault(p => p.Name.IndexOf("SimulatedMaterial", StringComparison.OrdinalIgnoreCase) >= 0 &&
                                               typeof(Material).IsAssignableFrom(p.PropertyType));

                if (pi != null)
                {
                    var sim = pi.GetValue(rmat, null);
                    if (sim is Material m) return m;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and end in null, which sends the caller to the diffuse
                // fallback.
                RhinoApp.WriteLine("RenderMaterial simulation via reflection failed: " + ex.Message);
            }

            return null;
        }

        // ----------------------------
        // Matching utilities
        // ----------------------------

        private static IEnumerable<string> Tokenize(string s)
        {
            // Because this is an iterator, Score reruns the normalization each time it enumerates
            // tokens, once per file.
            if (string.IsNullOrWhiteSpace(s)) yield break;
            var norm = Normalize(s);
            foreach (var p in norm.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                yield return p;
        }

        private static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Every character that is not a letter or digit becomes a space and letters are
            // lowercased, then runs of spaces collapse: "Steel_S235--JR" becomes "steel s235 jr".
            var t = new string(s.Select(ch => char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : ' ').ToArray());
            while (t.Contains("  ")) t = t.Replace("  ", " ");
            return t.Trim();
        }

        private static int Score(string fileBaseName, IEnumerable<string> tokens)
        {
            // A blank file name scores zero, so it cannot win.
            if (string.IsNullOrWhiteSpace(fileBaseName)) return 0;
            var f = Normalize(fileBaseName);
            int score = 0;

            foreach (var tk in tokens)
            {
                if (string.IsNullOrEmpty(tk)) continue;
                // This is a substring test, so short tokens can match inside longer words; tokens
                // of three or more characters add 3 and shorter ones add 1. For "S355 Steel"
                // against "Brushed_Steel", "steel" adds 3, "s355" adds nothing and the steel bonus
                // below adds 1, for a total of 4.
                if (f.Contains(tk)) score += tk.Length >= 3 ? 3 : 1;
            }

            // The category bonuses apply regardless of tokens, so files naming a material family
            // rank higher and can win without any token hit.
            if (f.Contains("steel")) score += 1;
            if (f.Contains("concrete")) score += 1;
            if (f.Contains("glulam") || f.Contains("timber") || f.Contains("wood") ||
                f.Contains("lvl") || f.Contains("osb") || f.Contains("clt")) score += 1;

            return score;
        }
    }
}
