/*
 * Looks after the native engine Module that a GH_Module carries. The handle is created lazily from
 * the module name and orientation mask, rebuilt from the engine bytes a document stores, and
 * released when the part is reloaded or disposed. Rotational freedom presets are turned into
 * orientation masks by the engine, through the handle when one exists.
 */
namespace Mivora
{
    internal static class ModuleEngineData
    {
        /// <summary>
        /// Returns the engine module, creating it from the name and mask on first use; the new
        /// handle is stored through the ref argument so later calls reuse it.
        /// </summary>
        internal static Module GetOrCreate(ref Module module, string name, uint orientationMask)
        {
            if (module == null)
            {
                module = Module.Create(name);
                module.SetOrientationMask(orientationMask);
            }
            return module;
        }

        /// <summary>
        /// The orientation mask of a rotational freedom preset (0 none, 1 X, 2 Y, 3 Z, 4 full). An
        /// existing engine module is given the preset and answers with its new mask; without one
        /// the engine derives the mask from the preset alone.
        /// </summary>
        internal static uint SetRotationalFreedom(Module module, int rotationalFreedom)
        {
            if (module == null)
                return SoltanixNative.OrientationMaskFromRotationalFreedom((uint)rotationalFreedom);
            module.SetRotationalFreedom((uint)rotationalFreedom);
            return module.GetOrientationMask();
        }

        /// <summary>
        /// Rebuilds the engine module from the bytes GH_Module.Write stores. GH_Module.Read lets
        /// only format version 6 through, whose bytes are the engine's project form
        /// (Module.SerializeProject).
        /// </summary>
        internal static Module Deserialize(int formatVersion, byte[] engineData)
        {
            return Module.DeserializeProject(engineData);
        }

        /// <summary>Disposes the engine module, if any, and clears the reference.</summary>
        internal static void Release(ref Module module)
        {
            module?.Dispose();
            module = null;
        }
    }
}
