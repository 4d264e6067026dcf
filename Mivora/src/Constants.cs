/*
 * Text shared by component registrations: the line feed used in descriptions and the category
 * names of the Grasshopper ribbon. Top is the plug-in's tab, Main its first panel.
 */
namespace Mivora.Plugin
{
    internal static class Constants
    {
        internal const string LF = "\n";

        internal static class ComponentCategory
        {
            internal static class Top
            {
                internal const string Name = "Soltanix 3";
            }

            internal static class Main
            {
                internal const string Name = "Main";
            }
        }
    }
}
