/*
 * Header describing a profile catalogue; the constructor presets defaults, and deserialised values
 * replace them only when their keys are present.
 */
using Newtonsoft.Json;

namespace StructLab.Models
{
    public sealed class CatalogueMetadata
    {
        [JsonProperty("catalog_version")]
        public string CatalogVersion { get; set; }

        [JsonProperty("standard")]
        public string Standard { get; set; }

        [JsonProperty("series")]
        public string Series { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// These two have no JsonProperty attribute, so Json.NET binds them by property name.
        /// </summary>
        public string LengthUnit { get; set; }
        public string MassPerLengthUnit { get; set; }

        public CatalogueMetadata()
        {
            CatalogVersion = "1.0.0";
            Standard = "EN 10365";
            Series = "HEA";
            Source = string.Empty;
            LengthUnit = "mm";
            MassPerLengthUnit = "kg/m";
        }
    }
}
