using System;
using Soltanix;

namespace Mivora;

/// <summary>Result of <c>soltanix_detect_connectors</c>: connector declarations and pair constraints.</summary>
public sealed class DetectConnectorsResult : IDisposable
{
    private DetectConnectorsResultHandle _handle;
    private bool _disposed;

    private DetectConnectorsResult(DetectConnectorsResultHandle handle) => _handle = handle;

    /// <summary>
    /// Run the connector-enumeration pass across the given face fingerprints.
    /// </summary>
    /// <param name="fingerprints">
    ///   Per-(module, face) fingerprints from <c>soltanix_face_fingerprint_build_cached</c>.
    ///   Same order as the parallel <paramref name="faceIndices"/> / <paramref name="moduleIndices"/>.
    /// </param>
    /// <param name="faceIndices">Face index per fingerprint.</param>
    /// <param name="moduleIndices">Originating-module array index per fingerprint.</param>
    public static unsafe DetectConnectorsResult Run(
        FaceFingerprint[] fingerprints, byte[] faceIndices, uint[] moduleIndices)
    {
        int n = fingerprints.Length;
        var handles = new FaceFingerprintHandle[n];
        for (var i = 0; i < n; i++) handles[i] = fingerprints[i].Handle;

        fixed (FaceFingerprintHandle* handlesPtr = handles)
        fixed (byte* facesPtr = faceIndices)
        fixed (uint* modulesPtr = moduleIndices)
        {
            DetectConnectorsResultHandle result;
            SoltanixNative.Check(NativeMethods.soltanix_detect_connectors(
                handlesPtr, facesPtr, modulesPtr, (UIntPtr)n, &result));
            GC.KeepAlive(fingerprints);
            return new DetectConnectorsResult(result);
        }
    }

    /// <summary>Number of connector entries and pair constraints.</summary>
    public unsafe void GetCounts(out uint connectorCount, out uint pairCount)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(DetectConnectorsResult));
        }
        uint cc = 0, pc = 0;
        SoltanixNative.Check(NativeMethods.soltanix_detect_connectors_result_counts(
            _handle, &cc, &pc));
        connectorCount = cc;
        pairCount = pc;
        GC.KeepAlive(this);
    }

    /// <summary>
    /// One connector entry: index into caller's string table, owning module index,
    /// face index and rotation.
    /// </summary>
    public unsafe DetectedConnectorEntry GetConnector(uint index)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(DetectConnectorsResult));
        }
        uint nameIndex = 0, moduleIndex = 0;
        byte faceIndex = 0, rot = 0;
        SoltanixNative.Check(NativeMethods.soltanix_detect_connectors_result_get(
            _handle, index, &nameIndex, &moduleIndex, &faceIndex, &rot));
        var entry = new DetectedConnectorEntry
        {
            NameIndex = nameIndex,
            ModuleIndex = moduleIndex,
            FaceIndex = faceIndex,
            // The engine reports the rotation in quarter turns (one byte); connectors take degrees.
            Rotation = rot * 90,
        };
        GC.KeepAlive(this);
        return entry;
    }

    /// <summary>One pair constraint: two connector-name indices (into the caller's table) and the four compatible rotations.</summary>
    public unsafe DetectedConnectorPairEntry GetPair(uint index)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(DetectConnectorsResult));
        }
        uint srcName = 0, tgtName = 0;
        byte* rotations = stackalloc byte[4];
        SoltanixNative.Check(NativeMethods.soltanix_detect_connectors_result_get_pair(
            _handle, index, &srcName, &tgtName, rotations));
        var entry = new DetectedConnectorPairEntry
        {
            SourceNameIndex = srcName,
            TargetNameIndex = tgtName,
            CompatibleRotations = new[] { rotations[0] != 0, rotations[1] != 0, rotations[2] != 0, rotations[3] != 0 },
        };
        GC.KeepAlive(this);
        return entry;
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            NativeMethods.soltanix_detect_connectors_result_free(_handle);
            _disposed = true;
        }
        GC.SuppressFinalize(this);
    }

    ~DetectConnectorsResult() => Dispose();
}
