/*
 * Subtype of SectionProfile that adds no members of its own.
 */
namespace StructLab.Models
{
    public sealed class HemProfile : SectionProfile
    {
        public HemProfile()
        {
        }
    }
}
