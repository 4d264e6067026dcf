// Stand-in for the host library Grasshopper (Grasshopper 1 of Rhino 7), holding only what the
// Mivora plug-in calls and what a host needs to run it; it is not the real library.

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }

    public enum GH_ParamAccess { item = 0, list = 1, tree = 2 }

    public enum GH_DataMapping { None = 0, Flatten = 1, Graft = 2 }

    public enum GH_GetterResult { success = 0, cancel = 1, accept = 2 }

    public enum GH_LoadingInstruction { Proceed = 0, Abort = 1 }

    public enum GH_Conversion { Primary = 1, Secondary = 2, Both = 3 }

    [System.Flags]
    public enum GH_Exposure
    {
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16,
        septenary = 128,
    }
}
