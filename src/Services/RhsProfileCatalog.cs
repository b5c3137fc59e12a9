/*
 * Turns an embedded JSON resource into a list of RhsProfile objects through RhsCatalogue, then
 * indexes them by name without regard to case. The list keeps file order for GetAll and Names, and
 * TryGet reads the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    /// <summary>
    /// Catalog for RHS (rectangular / oval) JSON (EN 10210).
    /// </summary>
    public sealed class RhsProfileCatalog
    {
        private readonly List<RhsProfile> _profiles;
        private readonly Dictionary<string, RhsProfile> _byName;

        public RhsProfileCatalog(string embeddedResourcePath)
        {
            string json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            var cat = JsonConvert.DeserializeObject<RhsCatalogue>(json);
            if (cat == null) throw new InvalidOperationException("Failed to parse RHS catalogue.");

            // Covers an explicit null "profiles" value, which replaces the constructor's empty
            // list during deserialization.
            _profiles = cat.Profiles ?? new List<RhsProfile>();
            _byName = new Dictionary<string, RhsProfile>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var p in _profiles)
            {
                // Blank names stay in the list but not in the index, and a repeated name keeps its
                // last entry.
                if (!string.IsNullOrWhiteSpace(p.Name))
                    _byName[p.Name] = p;
            }
        }

        public IList<RhsProfile> GetAll() => _profiles;

        public RhsProfile TryGet(string name)
        {
            // Null or blank input returns null before the dictionary is touched.
            if (string.IsNullOrWhiteSpace(name)) return null;
            return _byName.TryGetValue(name, out var p) ? p : null;
        }

        public IList<string> Names() => _profiles.Select(p => p.Name).ToList();
    }

    /// <summary>Root object for RHS JSON.</summary>
    public sealed class RhsCatalogue
    {
        /// <summary>
        /// Maps the lowercase JSON key onto this property.
        /// </summary>
        [JsonProperty("profiles")]
        public List<RhsProfile> Profiles { get; set; }
        public RhsCatalogue() { Profiles = new List<RhsProfile>(); }
    }
}
