/*
 * Holds one named meter attribute's allowed and total use counts as public fields set by the
 * constructor.
 */
namespace SyviMex.Maproom
{
    public class LicenseMeterAttribute {
        public string Name;
        public uint AllowedUses;
        public uint TotalUses;

        public LicenseMeterAttribute(string name, uint allowedUses, uint totalUses) {
            Name = name;
            AllowedUses = allowedUses;
            TotalUses = totalUses;
        }
    }
}
