using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    /// <summary>
    /// Catalog for SHS (square hollow sections) JSON (EN 10210).
    /// </summary>
    public sealed class ShsProfileCatalog
    {
        private readonly List<ShsProfile> _profiles;
        private readonly Dictionary<string, ShsProfile> _byName;

        public ShsProfileCatalog(string embeddedResourcePath)
        {
            string json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            var cat = JsonConvert.DeserializeObject<ShsCatalogue>(json);
            if (cat == null) throw new InvalidOperationException("Failed to parse SHS catalogue.");

            _profiles = cat.Profiles ?? new List<ShsProfile>();
            _byName = new Dictionary<string, ShsProfile>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var p in _profiles)
            {
                if (!string.IsNullOrWhiteSpace(p.Name))
                    _byName[p.Name] = p;
            }
        }

        public IList<ShsProfile> GetAll() => _profiles;

        public ShsProfile TryGet(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return _byName.TryGetValue(name, out var p) ? p : null;
        }

        public IList<string> Names() => _profiles.Select(p => p.Name).ToList();
    }

    /// <summary>Root object for SHS JSON.</summary>
    public sealed class ShsCatalogue
    {
        [JsonProperty("profiles")]
        public List<ShsProfile> Profiles { get; set; }
        public ShsCatalogue() { Profiles = new List<ShsProfile>(); }
    }
}
