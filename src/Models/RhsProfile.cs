/*
 * Catalogue record of a rectangular hollow section, filled from lower-case JSON keys.
 * HollowSectionGeometryFactory builds its loops from H, B, T, Ro and Ri, clamping negative radii
 * to zero, and Name starts empty rather than null.
 */
using Newtonsoft.Json;

namespace StructLab.Models
{
    public sealed class RhsProfile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("h")]
        public double H { get; set; }

        [JsonProperty("b")]
        public double B { get; set; }

        [JsonProperty("t")]
        public double T { get; set; }

        [JsonProperty("ro")]
        public double Ro { get; set; }

        [JsonProperty("ri")]
        public double Ri { get; set; }

        [JsonProperty("d")]
        public double D { get; set; }

        [JsonProperty("kg_per_m")]
        public double KgPerM { get; set; }

        public RhsProfile()
        {
            Name = string.Empty;
        }
    }
}
