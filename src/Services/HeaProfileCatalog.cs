using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using StructLab.Models;

namespace StructLab.Services
{
    /// <summary>
    /// Responsável por ler o catálogo HEA a partir de um recurso embutido (JSON)
    /// e expor perfis para o aplicativo via API simples.
    /// </summary>
    public sealed class HeaProfileCatalog
    {
        private readonly HeaCatalogue _data;
        private readonly Dictionary<string, HeaProfile> _byName;

        /// <param name="embeddedResourcePath">Nome do recurso embutido (LogicalName). Ex.: "StructLab.Data.HEA_catalogue.v1.json"</param>
        public HeaProfileCatalog(string embeddedResourcePath)
        {
            string json = EmbeddedResourceLoader.ReadText(embeddedResourcePath);
            // A JSON literal null deserializes to null rather than throwing, so it is reported as
            // a parse failure here.
            var cat = JsonConvert.DeserializeObject<HeaCatalogue>(json);
            if (cat == null) throw new InvalidOperationException("Failed to parse HEA catalogue.");
            _data = cat;
            _byName = new Dictionary<string, HeaProfile>(StringComparer.InvariantCultureIgnoreCase);
            // A repeated name, even one differing only in case, keeps the last profile. Blank
            // names are not indexed.
            foreach (var p in _data.Profiles)
            {
                if (!string.IsNullOrWhiteSpace(p.Name))
                    _byName[p.Name] = p;
            }
        }

        public IList<HeaProfile> GetAll() => _data.Profiles;

        public HeaProfile TryGet(string name)
        {
            // Dictionary lookups throw on a null key, so blank input returns null first.
            if (string.IsNullOrWhiteSpace(name)) return null;
            return _byName.TryGetValue(name, out var p) ? p : null;
        }

        public IList<string> Names()
        {
            // Keeps file order, including repeated and blank names.
            return _data.Profiles.Select(p => p.Name).ToList();
        }
    }
}
