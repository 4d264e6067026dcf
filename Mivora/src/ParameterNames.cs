/*
 * Parameter names shared by the module components, one small class per parameter. The members
 * are passed as the name and nickname arguments of AddParameter, for example
 * Param_Geometry.OutputNickName as the name and Param_Geometry.OutputShortDescription as the
 * nickname. Param_Geometry also names a Grasshopper parameter type; inside namespace Mivora this
 * class is found first.
 */
namespace Mivora
{
    internal static class Param_Module
    {
        internal const string InputNickName = "Module";
    }

    internal static class Param_Modules
    {
        internal const string InputNickName = "Modules";
        internal const string InputShortDescription = "M";
    }

    internal static class Param_ModuleName
    {
        internal const string OutputNickName = "Module Name";
    }

    internal static class Param_Geometry
    {
        internal const string OutputNickName = "Geometry";
        internal const string OutputShortDescription = "G";
    }

    internal static class Param_IsValid
    {
        internal const string OutputNickName = "Is Valid";
        internal const string OutputShortDescription = "V";
    }
}
