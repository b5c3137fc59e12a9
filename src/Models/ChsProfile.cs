/*
 * Circular hollow section record bound to the JSON keys name, d, t and kg_per_m; Name starts empty
 * rather than null.
 */
using Newtonsoft.Json;

namespace StructLab.Models
{
    public sealed class ChsProfile
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("d")]
        public double D { get; set; }

        [JsonProperty("t")]
        public double T { get; set; }

        [JsonProperty("kg_per_m")]
        public double KgPerM { get; set; }

        public ChsProfile()
        {
            Name = string.Empty;
        }
    }
}
