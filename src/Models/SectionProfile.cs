/*
 * Shared dimension set for the profile subtypes, with every value starting at zero or empty. Only
 * KgPerM has an explicit JSON key, so the rest bind by property name; ISectionGeometryFactory
 * reads H, B, Tw, Tf and R1.
 */
using Newtonsoft.Json;

namespace StructLab.Models
{
    public abstract class SectionProfile
    {
        public string Series { get; set; }
        public string Name { get; set; }

        public double H { get; set; }
        public double B { get; set; }
        public double Tw { get; set; }
        public double Tf { get; set; }
        public double R1 { get; set; }

        [JsonProperty("kg_per_m")]
        public double KgPerM { get; set; }

        protected SectionProfile()
        {
            Series = string.Empty;
            Name = string.Empty;
            H = 0d;
            B = 0d;
            Tw = 0d;
            Tf = 0d;
            R1 = 0d;
            KgPerM = 0d;
        }
    }
}
