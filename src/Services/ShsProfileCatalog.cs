/*
 * Loads RhsProfile records from an embedded JSON resource once, at construction, and serves them
 * as a list or by name. The list keeps file order and every entry. The name index skips null or
 * blank-named entries, ignores case, and keeps the last entry when a name repeats, so lookups by
 * name and iteration can disagree. Nothing changes this state after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    public sealed class ShsProfileCatalog
    {
        private readonly List<RhsProfile> _profiles;
        private readonly Dictionary<string, RhsProfile> _byName;

        public ShsProfileCatalog(string embeddedResourcePath)
        {
            var json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            // The text is parsed as an RhsCatalogue; a null result throws, and a missing profiles
            // list becomes an empty one.
            var cat = JsonConvert.DeserializeObject<RhsCatalogue>(json);

            if (cat == null)
                throw new InvalidOperationException("Failed to parse SHS catalogue.");

            _profiles = cat.Profiles ?? new List<RhsProfile>();
            _byName = new Dictionary<string, RhsProfile>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var p in _profiles)
            {
                if (p == null || string.IsNullOrWhiteSpace(p.Name))
                    continue;

                _byName[p.Name] = p;
            }
        }

        public IList<RhsProfile> GetAll()
        {
            return _profiles;
        }

        /// <summary>
        /// A blank or whitespace name returns null without a lookup, and matching ignores case.
        /// </summary>
        public RhsProfile TryGet(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            RhsProfile profile;

            return _byName.TryGetValue(name, out profile)
                ? profile
                : null;
        }

        /// <summary>
        /// Names follow list order, so unlike the index keys they can repeat or be empty.
        /// </summary>
        public IList<string> Names()
        {
            return _profiles.Select(p => p.Name).ToList();
        }
    }
}
