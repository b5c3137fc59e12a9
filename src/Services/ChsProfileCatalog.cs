/*
 * Parses an embedded JSON resource into a ChsCatalogue and keeps its profiles in two forms: a list
 * in file order and a name index that ignores case. GetAll and Names read the list and TryGet
 * reads the index. Both hold the same objects, which are fixed once the constructor finishes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    /// <summary>
    /// Catalog for CHS (circular hollow sections) JSON (EN 10210).
    /// Uses JsonProperty to respect camelCase schema.
    /// </summary>
    public sealed class ChsProfileCatalog
    {
        private readonly List<ChsProfile> _profiles;
        private readonly Dictionary<string, ChsProfile> _byName;

        public ChsProfileCatalog(string embeddedResourcePath)
        {
            string json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            var cat = JsonConvert.DeserializeObject<ChsCatalogue>(json);
            if (cat == null) throw new InvalidOperationException("Failed to parse CHS catalogue.");

            // An explicit null "profiles" in the JSON overrides the default empty list, so this
            // fallback keeps GetAll from returning null.
            _profiles = cat.Profiles ?? new List<ChsProfile>();
            _byName = new Dictionary<string, ChsProfile>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var p in _profiles)
            {
                // Unnamed profiles stay reachable through GetAll but not through TryGet. A
                // duplicate name maps to its last occurrence, because the indexer overwrites.
                if (!string.IsNullOrWhiteSpace(p.Name))
                    _byName[p.Name] = p;
            }
        }

        public IList<ChsProfile> GetAll() => _profiles;

        public ChsProfile TryGet(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return _byName.TryGetValue(name, out var p) ? p : null;
        }

        public IList<string> Names()
        {
            var list = new List<string>(_profiles.Count);
            foreach (var p in _profiles) list.Add(p.Name);
            return list;
        }
    }

    /// <summary>Root object for CHS JSON.</summary>
    public sealed class ChsCatalogue
    {
        [JsonProperty("profiles")]
        public List<ChsProfile> Profiles { get; set; }
        public ChsCatalogue() { Profiles = new List<ChsProfile>(); }
    }
}
