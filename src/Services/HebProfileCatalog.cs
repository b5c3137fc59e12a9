/*
 * Reads an embedded JSON catalogue into the HeaCatalogue shape, so this data uses the same fields
 * as HeaProfile. It offers the profiles as a list in file order plus a name index that ignores
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    /// <summary>
    /// HEB catalog (in-memory). Mirrors HeaProfileCatalog but uses HeaCatalogue (schema-compatible).
    /// </summary>
    public sealed class HebProfileCatalog
    {
        private readonly List<HeaProfile> _profiles;
        private readonly Dictionary<string, HeaProfile> _byName;

        public HebProfileCatalog(string embeddedResourcePath)
        {
            string json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            var cat = JsonConvert.DeserializeObject<HeaCatalogue>(json);
            if (cat == null) throw new InvalidOperationException("Failed to parse HEB catalogue.");

            _profiles = cat.Profiles ?? new List<HeaProfile>();
            _byName = new Dictionary<string, HeaProfile>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var p in _profiles)
            {
                // Null array entries are left out of the index.
                if (p == null) continue;
                // A name seen twice resolves to its later entry, because the indexer overwrites.
                if (!string.IsNullOrWhiteSpace(p.Name))
                    _byName[p.Name] = p;
            }
        }

        public IList<HeaProfile> GetAll() => _profiles;

        public HeaProfile TryGet(string name)
        {
            // Blank or null names return null at once, which also keeps a null key away from the
            // dictionary.
            if (string.IsNullOrWhiteSpace(name)) return null;
            return _byName.TryGetValue(name, out var p) ? p : null;
        }

        public IList<string> Names() => _profiles.Select(p => p.Name).ToList();
    }
}
