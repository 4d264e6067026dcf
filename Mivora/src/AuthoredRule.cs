/*
 * One rule as the user authored it, reduced to plain values for the never-firing check: its kind,
 * its text form for listings, and for each side the module name, face index and cell ordinal that
 * SoltanixAssembly.RuleRealizable takes.
 */
namespace Mivora
{
    internal enum AuthoredRuleKind
    {
        Allowed,
        Disallowed,
        Exclusive,
    }

    internal struct AuthoredRule
    {
        internal AuthoredRuleKind Kind;
        /// <summary>The rule's string form.</summary>
        internal string Label;
        internal string SourceModule;
        internal int SourceFace;
        internal int SourceCellOrdinal;
        internal string TargetModule;
        internal int TargetFace;
        internal int TargetCellOrdinal;
    }
}
