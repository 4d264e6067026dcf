/*
 * A static P/Invoke facade over the native soltanix library, where each method pins managed arrays
 * or UTF-8 encoded strings, calls one native export, and converts the result back to managed
 * types. The static constructor checks the ABI version before any member can be used.
 * Variable-length outputs follow one of two conventions: fill a fixed buffer and retry once at the
 * reported length, or query the size with a null buffer and then allocate exactly that size.
 * Failing status codes go through Check, which collects the thread's error text and error JSON
 * into a SoltanixException. The internal helpers near the end encode connector pairs and
 * assignments, pin them with GCHandles, write view structs pointing at the pinned bytes, and
 * release the pins with FreePins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Soltanix;

namespace Mivora
{
/// <summary>
/// Holds no state of its own besides the ABI constant; every result comes from the native library
/// or from buffers allocated per call.
/// </summary>
public static class SoltanixNative
{
  /// <summary>ABI version this SDK expects.</summary>
  public const uint ExpectedAbi = 36u;

  /// <summary>
  /// Runs once, before the first use of any member, so a library with the wrong ABI fails early;
  /// because the exception is thrown from a type initializer, callers receive it wrapped in a
  /// TypeInitializationException and the class stays unusable afterwards.
  /// </summary>
  static SoltanixNative()
  {
    EnsureCompatible();
  }

  /// <summary>ABI version reported by native library.</summary>
  public static uint AbiVersion() => NativeMethods.soltanix_abi_version();
  /// <summary>Schema version reported by native library.</summary>
  public static uint SchemaVersion() => NativeMethods.soltanix_schema_version();
  /// <summary>Library version string reported by native library.</summary>
  public static string VersionString()
  {
    // The native call returns the length it needs; 256 bytes covers the common case with one call
    // and no size query.
    const int bufSize = 256;
    var buf = new byte[bufSize];
    int len;
    unsafe
    {
      fixed (byte* p = buf)
      {
        len = (int)NativeMethods.soltanix_version_string(p, (UIntPtr)bufSize);
      }
    }
    // Zero or a negative length counts as "nothing reported" and gives an empty string instead of
    // an exception.
    if (len <= 0) return string.Empty;
    // Only the first len bytes are decoded because the rest of the buffer is still zero-filled;
    // e.g. a reported length of 12 decodes bytes 0 to 11.
    if (len <= bufSize) return Encoding.UTF8.GetString(buf, 0, len);
    // buffer too small — retry with exact size
    var big = new byte[len];
    unsafe
    {
      fixed (byte* p = big)
      {
        NativeMethods.soltanix_version_string(p, (UIntPtr)len);
      }
    }
    return Encoding.UTF8.GetString(big);
  }

  /// <summary>Available solver type names, parsed from the native list. Returns an empty
  /// array when the library reports nothing.</summary>
  public static string[] SolverTypes()
  {
    // Uses the same fixed-buffer-then-retry sequence as VersionString, and the result is text
    // listing the names in double quotes.
    const int bufSize = 256;
    var buf = new byte[bufSize];
    int len;
    unsafe
    {
      fixed (byte* p = buf)
      {
        len = (int)NativeMethods.soltanix_solver_types_available(p, (UIntPtr)bufSize);
      }
    }
    string json;
    // An empty report is turned into an empty list, so the parse below finds no quotes and the
    // method returns a zero-length array.
    if (len <= 0) json = "[]";
    else if (len <= bufSize) json = Encoding.UTF8.GetString(buf, 0, len);
    else
    {
      var big = new byte[len];
      unsafe
      {
        fixed (byte* p = big)
        {
          NativeMethods.soltanix_solver_types_available(p, (UIntPtr)len);
        }
      }
      json = Encoding.UTF8.GetString(big);
    }
    // crude list parse — entries are double-quoted strings
    var names = new List<string>();
    var idx = 0;
    // Takes the text between each successive pair of double quotes; for ["a","b"] the quotes sit
    // at 1 and 3, giving "a" with idx set to 4, then at 5 and 7, giving "b", and the search for a
    // third quote fails and ends the loop.
    while (true)
    {
      var q1 = json.IndexOf('"', idx);
      if (q1 < 0) break;
      var q2 = json.IndexOf('"', q1 + 1);
      // An unmatched final quote ends the scan and drops the text after it.
      if (q2 < 0) break;
      names.Add(json.Substring(q1 + 1, q2 - q1 - 1));
      idx = q2 + 1;
    }
    return names.ToArray();
  }

  /// <summary>Throws if the linked DLL's ABI version doesn't match this SDK.</summary>
  public static void EnsureCompatible()
  {
    // Compared by exact equality, so a newer library is rejected just like an older one.
    var v = AbiVersion();
    if (v != ExpectedAbi)
      throw new SoltanixException(SoltanixResult.ErrInvalidInput,
        "Soltanix ABI mismatch: expected " + ExpectedAbi + ", library reports " + v);
  }

  /// <summary>Smoke-test that the native library is loadable and resolves P/Invoke entry points.
  /// Returns normally on success, throws DllNotFoundException / EntryPointNotFoundException otherwise.</summary>
  public static void Probe()
  {
    // Calling any export forces the runtime to load the library and bind the symbol, so failures
    // surface here as the loader exceptions rather than as a result code.
    NativeMethods.soltanix_probe();
  }

  /// <summary>Connected-component split for the slot validator. Takes the integer [x,y,z] triples
  /// of the input positions and returns the JSON produced by the native library.
  /// The caller is responsible for deserializing.</summary>
  public static unsafe string SplitDisjointJson((int X, int Y, int Z)[] positions)
  {
    // A null array is treated as empty, and fixed on an empty array yields a null pointer that is
    // passed along with a count of 0.
    var n = positions?.Length ?? 0;
    // Flattens the triples into x,y,z order; e.g. (1,2,3),(4,5,6) become [1,2,3,4,5,6] with n = 2.
    var flat = new int[n * 3];
    for (var i = 0; i < n; i++)
    {
      flat[i * 3] = positions[i].X;
      flat[i * 3 + 1] = positions[i].Y;
      flat[i * 3 + 2] = positions[i].Z;
    }
    fixed (int* p = flat)
    {
      // The first call only asks for the byte size of the JSON, so the second call can be given an
      // exact buffer while the input stays pinned within the same fixed block.
      var need = (int)NativeMethods.soltanix_grid_boxes_split_disjoint_json_size(p, (UIntPtr)n);
      var buf = new byte[need];
      // A required size of zero returns an empty JSON list without making the second call.
      if (buf.Length == 0) return "[]";
      fixed (byte* pbuf = buf)
        Check(NativeMethods.soltanix_grid_boxes_split_disjoint_json(p, (UIntPtr)n, pbuf, (UIntPtr)buf.Length));
      return Encoding.UTF8.GetString(buf, 0, buf.Length);
    }
  }

  /// <summary>Per-slot boundary-cell mask for the validator's preprocessing pass. Returns one
  /// bool per input position.</summary>
  public static unsafe bool[] BoundaryMask(int[] positions, int layers, bool[] axes)
  {
    // Reads positions as flat x,y,z triples and drops any remainder; e.g. 7 ints give n = 2.
    var n = positions != null ? positions.Length / 3 : 0;
    var result = new bool[n];
    // Returns before indexing axes, so an empty input does not require axes to be non-null.
    if (n == 0) return result;
    var mask = new byte[n];
    // axes must hold at least three entries, one flag per axis, and the native side writes one
    // byte per position into mask, whose capacity is exactly n.
    fixed (int* p = positions)
    fixed (byte* m = mask)
      Check(NativeMethods.soltanix_slots_boundary_mask(
        p, (UIntPtr)n, (uint)layers,
        axes[0], axes[1], axes[2],
        m, (UIntPtr)n));
    // Any nonzero byte counts as a boundary cell.
    for (var i = 0; i < n; i++) result[i] = mask[i] != 0;
    return result;
  }

  /// <summary>Last thread-local error message (UTF-8 → string). Empty if no error.</summary>
  internal static string GetLastError()
  {
    // Uses the same fixed-buffer-then-retry sequence as VersionString with a 2048-byte first
    // buffer, and an empty result means nothing was recorded.
    const int bufSize = 2048;
    var buf = new byte[bufSize];
    int len;
    unsafe
    {
      fixed (byte* p = buf)
      {
        len = (int)NativeMethods.soltanix_last_error_message(p, (UIntPtr)bufSize);
      }
    }
    if (len <= 0) return string.Empty;
    if (len <= bufSize) return Encoding.UTF8.GetString(buf, 0, len);
    var big = new byte[len];
    unsafe
    {
      fixed (byte* p = big)
      {
        NativeMethods.soltanix_last_error_message(p, (UIntPtr)len);
      }
    }
    return Encoding.UTF8.GetString(big);
  }

  /// <summary>Last thread-local structured error as JSON for the last failed FFI call.
  /// Empty when no error has been recorded on this thread.</summary>
  internal static string GetLastErrorJson()
  {
    // Same sequence as GetLastError, but with an 8192-byte first attempt for the JSON form.
    const int bufSize = 8192;
    var buf = new byte[bufSize];
    int len;
    unsafe
    {
      fixed (byte* p = buf)
      {
        len = (int)NativeMethods.soltanix_last_error_json(p, (UIntPtr)bufSize);
      }
    }
    if (len <= 0) return string.Empty;
    if (len <= bufSize) return Encoding.UTF8.GetString(buf, 0, len);
    var big = new byte[len];
    unsafe
    {
      fixed (byte* p = big)
      {
        NativeMethods.soltanix_last_error_json(p, (UIntPtr)len);
      }
    }
    return Encoding.UTF8.GetString(big);
  }

  /// <summary>
  /// Check is called directly after each native call in this class that returns a result code, so
  /// both last-error reads follow the failing call with no other native call made in between.
  /// </summary>
  internal static void Check(SoltanixResult result)
  {
    if (result == SoltanixResult.Ok) return;
    var msg = GetLastError();
    var jsonMsg = GetLastErrorJson();
    // The message starts with the enum name and adds ": " and the native text only when that text
    // is non-empty; e.g. it could read "ErrInvalidInput: bad size" or just "ErrInvalidInput".
    var full = result.ToString();
    if (msg.Length > 0) full += ": " + msg;
    // The JSON is attached even when empty, so StructuredErrorJson is never null for exceptions
    // built here.
    throw new SoltanixException(result, full) { StructuredErrorJson = jsonMsg };
  }

  /// <summary>.dll / .so / .dylib filename for this platform.</summary>
  public static string LibraryFileName()
  {
    // Any platform that is neither Windows nor Linux falls through to the .dylib name.
    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return "soltanix_ffi.dll";
    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return "libsoltanix_ffi.so";
    return "libsoltanix_ffi.dylib";
  }

  /// <summary>Convert (x, y, z) position to linear index. Throws when the position
  /// falls outside the grid dimensions.</summary>
  public static unsafe int GridLinearIndex(uint dimsX, uint dimsY, uint dimsZ, int x, int y, int z)
  {
    // The dimensions and position are placed on the stack so the native call can read them as
    // three-element arrays without pinning heap memory.
    var dims = stackalloc uint[3] { dimsX, dimsY, dimsZ };
    var pos = stackalloc int[3] { x, y, z };
    var idx = NativeMethods.soltanix_grid_position_to_linear_index(dims, pos);
    // The native side signals an out-of-grid position with a negative index, which is turned into
    // ErrOutOfBounds here.
    if (idx < 0) throw new SoltanixException(SoltanixResult.ErrOutOfBounds, "position out of grid bounds");
    return (int)idx;
  }

  /// <summary>
  /// Returns the indices chosen by the native selection, at most count of them, with the output
  /// trimmed to the number the library reports writing.
  /// </summary>
  public static unsafe int[] MegamoduleSelectRepresentatives(
      int[] slotIndices,
      int[] partIndices,
      int[] baseNameIds,
      double[] frames,
      int count,
      double positionEpsilon)
  {
    // A count of zero returns immediately without pinning or calling the native side.
    if (count == 0) return new int[0];
    var outBuf = new int[count];
    UIntPtr outLen = UIntPtr.Zero;
    fixed (int* slotPtr = slotIndices)
    fixed (int* partPtr = partIndices)
    fixed (int* basePtr = baseNameIds)
    fixed (double* framePtr = frames)
    fixed (int* outPtr = outBuf)
    {
      // The output capacity equals count, and outLen receives how many entries were actually
      // written.
      Check(NativeMethods.soltanix_megamodule_select_representatives(
        slotPtr, partPtr, basePtr, framePtr, (UIntPtr)count,
        positionEpsilon,
        outPtr, (UIntPtr)count, &outLen));
    }
    // When fewer entries are written, only that prefix is copied; e.g. count 5 with outLen 3
    // returns the first three values.
    var actual = (int)outLen;
    if (actual == count) return outBuf;
    var shrunk = new int[actual];
    Array.Copy(outBuf, shrunk, actual);
    return shrunk;
  }

  /// <summary>
  /// Returns one decision per grid plus the output rules as a flat int array, four ints per rule,
  /// sized to the count the library reports.
  /// </summary>
  public static unsafe (int[] Decisions, int[] RulesOut) ModuleCullDuplicates(
      CellGrid[] grids,
      double[] boxDims,
      int[] nameIds,
      int count,
      double epsilon,
      int[] rulesIn,
      int ruleCount)
  {
    var decisions = new int[count];
    // An empty input skips the native call and returns two empty arrays.
    if (count == 0) return (decisions, new int[0]);
    var handles = new CellGridHandle[count];
    // Each grid's native handle is copied into a plain array so the library receives one
    // contiguous block of handles.
    for (var i = 0; i < count; i++) handles[i] = grids[i].Handle;
    // The capacity is at least one rule, so the output buffer is never empty; e.g. ruleCount 0
    // gives rulesCap 1 and a 4-int buffer.
    var rulesCap = ruleCount == 0 ? 1 : ruleCount;
    var rulesOut = new int[rulesCap * 4];
    UIntPtr rulesOutLen = UIntPtr.Zero;
    fixed (CellGridHandle* hPtr = handles)
    fixed (double* boxPtr = boxDims)
    fixed (int* namePtr = nameIds)
    fixed (int* rulesInPtr = rulesIn)
    fixed (int* decPtr = decisions)
    fixed (int* rulesOutPtr = rulesOut)
    {
      Check(NativeMethods.soltanix_module_cull_duplicates(
        hPtr, boxPtr, namePtr, (UIntPtr)count,
        epsilon,
        rulesInPtr, (UIntPtr)ruleCount,
        decPtr, rulesOutPtr, (UIntPtr)rulesCap, &rulesOutLen));
      // A reported rule count above the capacity means the output did not fit.
      var actualRules = (int)rulesOutLen;
      if (actualRules > rulesCap)
      {
        // The retry repeats the whole call with the same pinned inputs and a buffer of the
        // reported size; decisions is written again by the second call. E.g. ruleCount 2 gives 8
        // ints, a report of 3 rules reallocates to 12 ints, and the retry fills it.
        rulesCap = actualRules;
        rulesOut = new int[rulesCap * 4];
        fixed (int* retryPtr = rulesOut)
          Check(NativeMethods.soltanix_module_cull_duplicates(
            hPtr, boxPtr, namePtr, (UIntPtr)count,
            epsilon,
            rulesInPtr, (UIntPtr)ruleCount,
            decPtr, retryPtr, (UIntPtr)rulesCap, &rulesOutLen));
        actualRules = (int)rulesOutLen;
      }
      // Keeps the grid wrappers reachable until both native calls have returned, so they cannot be
      // collected while the library reads the handles copied from them.
      GC.KeepAlive(grids);
      // When the rule count exactly fills the buffer it is returned as is; otherwise only
      // actualRules * 4 ints are kept, e.g. 1 rule in an 8-int buffer returns 4 ints.
      if (actualRules * 4 == rulesOut.Length) return (decisions, rulesOut);
      var trimmed = new int[actualRules * 4];
      Array.Copy(rulesOut, trimmed, actualRules * 4);
      return (decisions, trimmed);
    }
  }

  /// <summary>
  /// A direct pass-through; the face index is not checked on the managed side.
  /// </summary>
  public static byte DirectionOpposite(byte faceIndex) =>
    NativeMethods.soltanix_direction_opposite(faceIndex);

  /// <summary>
  /// The native byte-sized flag is turned into a bool, with any nonzero value meaning true.
  /// </summary>
  public static bool DirectionIsOpposite(byte a, byte b) =>
    NativeMethods.soltanix_direction_is_opposite(a, b) != 0;

  public static byte FaceRotationOrbit(byte startFace, uint freedom) =>
    NativeMethods.soltanix_face_rotation_orbit(startFace, freedom);

  /// <summary>
  /// The native call writes through the addresses of local variables, because taking the address of
  /// an out parameter would require pinning it; the out parameters are assigned only after Check
  /// passes.
  /// </summary>
  public static unsafe void DirectionToUnit(byte faceIndex, out int x, out int y, out int z)
  {
    int xv = 0, yv = 0, zv = 0;
    Check(NativeMethods.soltanix_direction_to_unit(faceIndex, &xv, &yv, &zv));
    x = xv; y = yv; z = zv;
  }

  public static unsafe void ModuleFacePlanes(
      double centerX, double centerY, double centerZ,
      double xAxisX, double xAxisY, double xAxisZ,
      double yAxisX, double yAxisY, double yAxisZ,
      double xLen, double yLen, double zLen,
      double[] outData)
  {
    // outData must be non-null, since its length is read for the capacity, and the call fails
    // through Check when the native side rejects the input or the buffer.
    fixed (double* outPtr = outData)
    {
      Check(NativeMethods.soltanix_module_face_planes(
        centerX, centerY, centerZ,
        xAxisX, xAxisY, xAxisZ,
        yAxisX, yAxisY, yAxisZ,
        xLen, yLen, zLen,
        outPtr, (UIntPtr)outData.Length));
    }
  }

  /// <summary>
  /// The native side returns the number of doubles it needs, and the comparison runs after the
  /// call, so the exception message reports the size a caller would have to allocate before calling
  /// again.
  /// </summary>
  public static unsafe void CageEdges(double cellX, double cellY, double cellZ, double[] outBuf)
  {
    fixed (double* p = outBuf)
    {
      // The count is compared as ulong, so the conversion from the native unsigned size cannot
      // overflow an int.
      var n = (ulong)NativeMethods.soltanix_cage_edges(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
      if (n > (ulong)outBuf.Length)
        throw new SoltanixException(SoltanixResult.ErrInvalidInput,
          $"CageEdges buffer too small: need {n}, got {outBuf.Length}");
    }
  }

  /// <summary>
  /// Uses the same size contract as CageEdges: the returned count is checked against the buffer
  /// length after the call.
  /// </summary>
  public static unsafe void FaceHints(double cellX, double cellY, double cellZ, double[] outBuf)
  {
    fixed (double* p = outBuf)
    {
      var n = (ulong)NativeMethods.soltanix_face_hints(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
      if (n > (ulong)outBuf.Length)
        throw new SoltanixException(SoltanixResult.ErrInvalidInput,
          $"FaceHints buffer too small: need {n}, got {outBuf.Length}");
    }
  }

  /// <summary>
  /// The native count is returned as is, with no comparison to the buffer length, so callers
  /// compare it against outBuf themselves.
  /// </summary>
  public static unsafe uint RotationArcs(double cellX, double cellY, double cellZ, uint freedom, double[] outBuf)
  {
    fixed (double* p = outBuf)
    {
      return (uint)NativeMethods.soltanix_rotation_arcs(cellX, cellY, cellZ, freedom, p, (UIntPtr)outBuf.Length);
    }
  }

  /// <summary>
  /// Uses the same size contract as CageEdges, for label plane data.
  /// </summary>
  public static unsafe void NameLabelPlanes(double cellX, double cellY, double cellZ, double[] outBuf)
  {
    fixed (double* p = outBuf)
    {
      var n = (ulong)NativeMethods.soltanix_name_label_planes(cellX, cellY, cellZ, p, (UIntPtr)outBuf.Length);
      if (n > (ulong)outBuf.Length)
        throw new SoltanixException(SoltanixResult.ErrInvalidInput,
          $"NameLabelPlanes buffer too small: need {n}, got {outBuf.Length}");
    }
  }

  /// <summary>
  /// Uses the same size contract as CageEdges, but keyed only by the face index.
  /// </summary>
  public static unsafe void FaceGlyphBasis(uint faceIndex, double[] outBuf)
  {
    fixed (double* p = outBuf)
    {
      var n = (ulong)NativeMethods.soltanix_face_glyph_basis(faceIndex, p, (UIntPtr)outBuf.Length);
      if (n > (ulong)outBuf.Length)
        throw new SoltanixException(SoltanixResult.ErrInvalidInput,
          $"FaceGlyphBasis buffer too small: need {n}, got {outBuf.Length}");
    }
  }

  public static unsafe string GeoDetectRulePairs(string facesJson, double epsilon)
  {
    // A null facesJson makes GetBytes throw ArgumentNullException before any native call.
    var utf = Encoding.UTF8.GetBytes(facesJson);
    fixed (byte* p = utf)
    {
      // The first call, with a null buffer and zero capacity, returns only the byte size the
      // result needs.
      var need = (ulong)NativeMethods.soltanix_geo_detect_rule_pairs(p, (UIntPtr)utf.Length, epsilon, null, UIntPtr.Zero);
      // A required size of zero is treated as failure, and the exception carries the thread's last
      // error message.
      if (need == 0) throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
      var buf = new byte[need];
      fixed (byte* out_p = buf)
        NativeMethods.soltanix_geo_detect_rule_pairs(p, (UIntPtr)utf.Length, epsilon, out_p, (UIntPtr)buf.Length);
      // The whole buffer is decoded, because its length equals the reported size.
      return Encoding.UTF8.GetString(buf);
    }
  }

  /// <summary>
  /// Both inputs stay pinned across the size query and the fill call; it follows the same
  /// size-query sequence as GeoDetectRulePairs, with zero again treated as failure.
  /// </summary>
  public static unsafe string GeoMatchConnectors(string exemplarJson, string candidatesJson, double epsilon)
  {
    var exb = Encoding.UTF8.GetBytes(exemplarJson);
    var cb = Encoding.UTF8.GetBytes(candidatesJson);
    fixed (byte* exp = exb)
    fixed (byte* cp = cb)
    {
      var need = (ulong)NativeMethods.soltanix_geo_match_connectors(
        exp, (UIntPtr)exb.Length, cp, (UIntPtr)cb.Length, epsilon, null, UIntPtr.Zero);
      if (need == 0) throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
      var buf = new byte[need];
      fixed (byte* outp = buf)
        NativeMethods.soltanix_geo_match_connectors(
          exp, (UIntPtr)exb.Length, cp, (UIntPtr)cb.Length, epsilon, outp, (UIntPtr)buf.Length);
      return Encoding.UTF8.GetString(buf);
    }
  }

  /// <summary>
  /// onlyResolved is passed as 1 or 0, and the count is returned directly with no error path.
  /// </summary>
  public static unsafe uint SlotSetsOccurrenceCount(string slotsJson, string moduleName, bool onlyResolved)
  {
    var sj = Encoding.UTF8.GetBytes(slotsJson);
    var nb = Encoding.UTF8.GetBytes(moduleName);
    fixed (byte* sp = sj)
    fixed (byte* np = nb)
      return NativeMethods.soltanix_slot_sets_occurrence_count(
        sp, (UIntPtr)sj.Length, np, (UIntPtr)nb.Length,
        onlyResolved ? 1u : 0u);
  }

  /// <summary>
  /// Uses the same size-query sequence as the Geo methods, except that a zero size counts as no
  /// changes.
  /// </summary>
  public static unsafe string SlotSetsChanged(string aJson, string bJson)
  {
    var ab = Encoding.UTF8.GetBytes(aJson);
    var bb = Encoding.UTF8.GetBytes(bJson);
    fixed (byte* ap = ab)
    fixed (byte* bp = bb)
    {
      var need = (ulong)NativeMethods.soltanix_slot_sets_changed(
        ap, (UIntPtr)ab.Length, bp, (UIntPtr)bb.Length, null, UIntPtr.Zero);
      // A zero size gives an empty JSON list instead of an exception.
      if (need == 0) return "[]";
      var buf = new byte[need];
      fixed (byte* outp = buf)
        NativeMethods.soltanix_slot_sets_changed(
          ap, (UIntPtr)ab.Length, bp, (UIntPtr)bb.Length, outp, (UIntPtr)buf.Length);
      return Encoding.UTF8.GetString(buf);
    }
  }

  public static bool PointOnFace(
      double px, double py, double pz,
      double ox, double oy, double oz,
      double xx, double xy, double xz,
      double yx, double yy, double yz,
      double width, double height, double tolerance)
  {
    // The point is tested against a rectangle given by an origin, two axis vectors, a width and a
    // height, within the tolerance; any nonzero native result means true.
    return NativeMethods.soltanix_point_on_face(
      px, py, pz, ox, oy, oz, xx, xy, xz, yx, yy, yz,
      width, height, tolerance) != 0;
  }

  public static unsafe uint[] SlotFacePairs(int[] positions)
  {
    // positions is read as flat triples, so a remainder after dividing by 3 is ignored, and a null
    // array throws before the native call.
    var n = (UIntPtr)(positions.Length / 3);
    fixed (int* p = positions)
    {
      // The size query returns a count of uint elements, not bytes, which is used directly as the
      // array length.
      var need = (ulong)NativeMethods.soltanix_slot_face_pairs(p, n, null, UIntPtr.Zero);
      var buf = new uint[need];
      // When the count is zero, the empty array is returned without a second call.
      if (need > 0)
      {
        fixed (uint* outp = buf)
          NativeMethods.soltanix_slot_face_pairs(p, n, outp, (UIntPtr)buf.Length);
      }
      return buf;
    }
  }

  public static unsafe string GridFindPattern(string envelopeJson, string patternJson, double epsilon)
  {
    var ej = Encoding.UTF8.GetBytes(envelopeJson);
    var pj = Encoding.UTF8.GetBytes(patternJson);
    fixed (byte* ep = ej)
    fixed (byte* pp = pj)
    {
      var need = (ulong)NativeMethods.soltanix_grid_find_pattern(ep, (UIntPtr)ej.Length, pp, (UIntPtr)pj.Length, epsilon, null, UIntPtr.Zero);
      if (need == 0) throw new SoltanixException(SoltanixResult.ErrEngineError, GetLastError());
      var buf = new byte[need];
      fixed (byte* outp = buf)
        NativeMethods.soltanix_grid_find_pattern(ep, (UIntPtr)ej.Length, pp, (UIntPtr)pj.Length, epsilon, outp, (UIntPtr)buf.Length);
      return Encoding.UTF8.GetString(buf);
    }
  }

  /// <summary>
  /// faceIndices is passed with the same count n as the fingerprints, so it must hold at least n
  /// entries, one per fingerprint.
  /// </summary>
  public static unsafe uint[] DetectRulesFromFingerprints(FaceFingerprint[] fingerprints, byte[] faceIndices)
  {
    var n = fingerprints.Length;
    var handles = new Soltanix.FaceFingerprintHandle[n];
    // The handles are copied into a contiguous array so they can be pinned as one block for both
    // native calls.
    for (var i = 0; i < n; i++) handles[i] = fingerprints[i].Handle;
    fixed (Soltanix.FaceFingerprintHandle* hp = handles)
    fixed (byte* fp = faceIndices)
    {
      var need = (ulong)NativeMethods.soltanix_detect_rules_from_fingerprints(
        hp, fp, (UIntPtr)n, null, UIntPtr.Zero);
      var buf = new uint[need];
      if (need > 0)
      {
        fixed (uint* outp = buf)
          NativeMethods.soltanix_detect_rules_from_fingerprints(
            hp, fp, (UIntPtr)n, outp, (UIntPtr)buf.Length);
      }
      // Keeps the fingerprint wrappers reachable until both native calls have returned.
      GC.KeepAlive(fingerprints);
      return buf;
    }
  }

  /// <summary>
  /// Uses the same size-query and handle-array sequence as DetectRulesFromFingerprints, with no
  /// face indices.
  /// </summary>
  public static unsafe uint[] FingerprintGroups(FaceFingerprint[] fingerprints)
  {
    var n = fingerprints.Length;
    var handles = new Soltanix.FaceFingerprintHandle[n];
    for (var i = 0; i < n; i++) handles[i] = fingerprints[i].Handle;
    fixed (Soltanix.FaceFingerprintHandle* hp = handles)
    {
      var need = (ulong)NativeMethods.soltanix_fingerprint_groups(
        hp, (UIntPtr)n, null, UIntPtr.Zero);
      var buf = new uint[need];
      if (need > 0)
      {
        fixed (uint* outp = buf)
          NativeMethods.soltanix_fingerprint_groups(
            hp, (UIntPtr)n, outp, (UIntPtr)buf.Length);
      }
      GC.KeepAlive(fingerprints);
      return buf;
    }
  }

  /// <summary>
  /// The prototype handle is passed by value, and the candidates go through the pinned handle
  /// array.
  /// </summary>
  public static unsafe int[] MatchFingerprintsAgainstPrototype(
      FaceFingerprint prototype, FaceFingerprint[] candidates)
  {
    var n = candidates.Length;
    var handles = new Soltanix.FaceFingerprintHandle[n];
    for (var i = 0; i < n; i++) handles[i] = candidates[i].Handle;
    fixed (Soltanix.FaceFingerprintHandle* hp = handles)
    {
      var need = (ulong)NativeMethods.soltanix_match_fingerprints_against_prototype(
        prototype.Handle, hp, (UIntPtr)n, null, UIntPtr.Zero);
      var buf = new int[need];
      if (need > 0)
      {
        fixed (int* outp = buf)
          NativeMethods.soltanix_match_fingerprints_against_prototype(
            prototype.Handle, hp, (UIntPtr)n, outp, (UIntPtr)buf.Length);
      }
      // Both the prototype and the candidate wrappers are kept reachable past the native calls.
      GC.KeepAlive(prototype);
      GC.KeepAlive(candidates);
      return buf;
    }
  }

  /// <summary>
  /// The counts are cast to uint without a check, so a negative count is reinterpreted; e.g. -1
  /// becomes 4294967295.
  /// </summary>
  public static bool AuditHighIndifferenceRatio(int indifferentRuleCount, int explicitRuleCount) =>
    NativeMethods.soltanix_audit_high_indifference_ratio(
      (uint)indifferentRuleCount, (uint)explicitRuleCount) != 0;

  /// <summary>
  /// gridOk is passed as 1 or 0, the counts are cast to uint as in AuditHighIndifferenceRatio, and
  /// any nonzero native result means true.
  /// </summary>
  public static bool AuditHardErrorClass(
      int slotsContradictoryCount,
      int slotsWithUnknownModulesCount,
      bool gridOk,
      int rulesReferringUnknownModuleCount) =>
    NativeMethods.soltanix_audit_hard_error_class(
      (uint)slotsContradictoryCount,
      (uint)slotsWithUnknownModulesCount,
      gridOk ? 1u : 0u,
      (uint)rulesReferringUnknownModuleCount) != 0;

  /// <summary>
  /// dims is passed with the same count as nameGroupIds, so it must cover that many entries in
  /// whatever layout the native side reads; the output follows the usual size-query sequence.
  /// </summary>
  public static unsafe uint[] AuditIdenticalDimensionVariants(
    uint[] nameGroupIds, double[] dims, double epsilon)
  {
    var count = nameGroupIds.Length;
    fixed (uint* gp = nameGroupIds)
    fixed (double* dp = dims)
    {
      var need = (ulong)NativeMethods.soltanix_audit_identical_dimension_variants(
        gp, dp, (UIntPtr)count, epsilon, null, UIntPtr.Zero);
      var buf = new uint[need];
      if (need > 0)
      {
        fixed (uint* outp = buf)
          NativeMethods.soltanix_audit_identical_dimension_variants(
            gp, dp, (UIntPtr)count, epsilon, outp, (UIntPtr)buf.Length);
      }
      return buf;
    }
  }

  public static unsafe void RulePreviewControlPoints(
      uint srcFace, double fromX, double fromY, double fromZ, double srcAxisDim,
      uint tgtFace, double toX, double toY, double toZ, double tgtAxisDim,
      double[] outBuf)
  {
    // The native result is discarded, so no failure or size report from this call reaches the
    // caller.
    fixed (double* p = outBuf)
    {
      NativeMethods.soltanix_rule_preview_control_points(
        srcFace, fromX, fromY, fromZ, srcAxisDim,
        tgtFace, toX, toY, toZ, tgtAxisDim,
        p, (UIntPtr)outBuf.Length);
    }
  }

  public static unsafe uint ConnectorArrows(
      uint faceIndex,
      double faceOriginX,
      double faceOriginY,
      double faceOriginZ,
      double faceSize,
      int    rotationDeg,
      bool[] symmetry,
      double[] outBuf)
  {
    // symmetry must hold at least four flags, each passed as 1 or 0, and the native count is
    // returned without comparing it to the buffer length.
    fixed (double* p = outBuf)
    {
      return (uint)NativeMethods.soltanix_connector_arrows(
        faceIndex,
        faceOriginX, faceOriginY, faceOriginZ,
        faceSize,
        rotationDeg,
        symmetry[0] ? 1u : 0u, symmetry[1] ? 1u : 0u,
        symmetry[2] ? 1u : 0u, symmetry[3] ? 1u : 0u,
        p, (UIntPtr)outBuf.Length);
    }
  }

  public static unsafe void ConnectorNameLabel(
      uint faceIndex,
      double faceOriginX,
      double faceOriginY,
      double faceOriginZ,
      double faceSize,
      int    rotationDeg,
      double[] outBuf)
  {
    // The native result is discarded, as in RulePreviewControlPoints.
    fixed (double* p = outBuf)
    {
      NativeMethods.soltanix_connector_name_label(
        faceIndex,
        faceOriginX, faceOriginY, faceOriginZ,
        faceSize,
        rotationDeg,
        p, (UIntPtr)outBuf.Length);
    }
  }

  public static unsafe void TerminatorBadge(
      uint faceIndex,
      double faceOriginX,
      double faceOriginY,
      double faceOriginZ,
      double faceSize,
      double[] outBuf)
  {
    // The native result is discarded here too; only the contents of outBuf are returned to the
    // caller.
    fixed (double* p = outBuf)
    {
      NativeMethods.soltanix_terminator_badge(
        faceIndex,
        faceOriginX, faceOriginY, faceOriginZ,
        faceSize,
        p, (UIntPtr)outBuf.Length);
    }
  }

  public static unsafe bool ConnectorNameIsReserved(string name)
  {
    // A null or empty name returns true without calling the native side.
    if (string.IsNullOrEmpty(name)) return true;
    var bytes = Encoding.UTF8.GetBytes(name);
    fixed (byte* p = bytes)
    {
      return NativeMethods.soltanix_connector_name_is_valid(p, (UIntPtr)bytes.Length) != 0;
    }
  }

  /// <summary>Project a <see cref="Module"/> array to the native handle array.</summary>
  internal static ModuleHandle[] ModuleHandles(Module[] modules)
  {
    // The handles keep the order of the input array, so index i in the result belongs to
    // modules[i].
    var arr = new ModuleHandle[modules.Length];
    for (var i = 0; i < modules.Length; i++) arr[i] = modules[i].Handle;
    return arr;
  }

  /// <summary>
  /// Only the first count entries are encoded, so count may be smaller than pairs.Length but not
  /// larger; a null string makes GetBytes throw.
  /// </summary>
  internal static (byte[] Src, byte[] Tgt)[] EncodePairs(
      (string Src, string Tgt)[] pairs, int count)
  {
    var utf8 = new (byte[] Src, byte[] Tgt)[count];
    for (var i = 0; i < count; i++)
    {
      utf8[i] = (Encoding.UTF8.GetBytes(pairs[i].Src),
                 Encoding.UTF8.GetBytes(pairs[i].Tgt));
    }
    return utf8;
  }

  /// <summary>
  /// Keeps only the two string fields of each assignment as UTF-8; the face index, rotation and
  /// symmetry are read from the original tuples later, in FillAssignmentView.
  /// </summary>
  internal static (byte[] ModuleName, byte[] HostConnectorName)[] EncodeAssignments(
      (string ModuleName, int HostFaceIndex, string HostConnectorName,
       int ConnectorRotation, bool[] ConnectorSymmetry)[] assignments,
      int count)
  {
    var utf8 = new (byte[] ModuleName, byte[] HostConnectorName)[count];
    for (var i = 0; i < count; i++)
    {
      utf8[i] = (Encoding.UTF8.GetBytes(assignments[i].ModuleName),
                 Encoding.UTF8.GetBytes(assignments[i].HostConnectorName));
    }
    return utf8;
  }

  internal static GCHandle[] PinPairBytes(
      (byte[] Src, byte[] Tgt)[] bytes, int count)
  {
    // Two handles per pair in fixed slots, source at 2i and target at 2i+1; FillPairView depends
    // on this layout, and the pins hold the arrays in place until FreePins releases them.
    var pins = new GCHandle[count * 2];
    for (var i = 0; i < count; i++)
    {
      pins[i * 2]     = GCHandle.Alloc(bytes[i].Src, GCHandleType.Pinned);
      pins[i * 2 + 1] = GCHandle.Alloc(bytes[i].Tgt, GCHandleType.Pinned);
    }
    return pins;
  }

  internal static GCHandle[] PinAssignmentBytes(
      (byte[] ModuleName, byte[] HostConnectorName)[] bytes, int count)
  {
    // Uses the same two-slot layout as PinPairBytes: module name at 2i and host connector name at
    // 2i+1, as FillAssignmentView expects.
    var pins = new GCHandle[count * 2];
    for (var i = 0; i < count; i++)
    {
      pins[i * 2]     = GCHandle.Alloc(bytes[i].ModuleName, GCHandleType.Pinned);
      pins[i * 2 + 1] = GCHandle.Alloc(bytes[i].HostConnectorName, GCHandleType.Pinned);
    }
    return pins;
  }

  internal static unsafe void FillPairView(
      Soltanix.ConnectorPairView* views, int index,
      GCHandle[] pins, (byte[] Src, byte[] Tgt)[] bytes)
  {
    // The view stores raw addresses into the pinned arrays, so it is valid only until FreePins
    // runs on the same pins.
    views[index] = new Soltanix.ConnectorPairView
    {
      src_ptr = (byte*)pins[index * 2].AddrOfPinnedObject(),
      src_len = (UIntPtr)bytes[index].Src.Length,
      tgt_ptr = (byte*)pins[index * 2 + 1].AddrOfPinnedObject(),
      tgt_len = (UIntPtr)bytes[index].Tgt.Length,
    };
  }

  internal static unsafe void FillAssignmentView(
      Soltanix.ConnectorAssignmentView* views, int index,
      GCHandle[] pins,
      (byte[] ModuleName, byte[] HostConnectorName)[] bytes,
      (string ModuleName, int HostFaceIndex, string HostConnectorName,
       int ConnectorRotation, bool[] ConnectorSymmetry)[] assignments)
  {
    // sym must hold at least four entries, each written as a 1 or 0 byte.
    var sym = assignments[index].ConnectorSymmetry;
    // HostFaceIndex is cast to byte, so values outside 0 to 255 wrap; e.g. 258 becomes 2 in an
    // unchecked context.
    views[index] = new Soltanix.ConnectorAssignmentView
    {
      module_name_ptr      = (byte*)pins[index * 2].AddrOfPinnedObject(),
      module_name_len      = (UIntPtr)bytes[index].ModuleName.Length,
      face_index           = (byte)assignments[index].HostFaceIndex,
      connector_name_ptr   = (byte*)pins[index * 2 + 1].AddrOfPinnedObject(),
      connector_name_len   = (UIntPtr)bytes[index].HostConnectorName.Length,
      rotation             = assignments[index].ConnectorRotation,
      symmetry_flag_0      = sym[0] ? (byte)1 : (byte)0,
      symmetry_flag_1      = sym[1] ? (byte)1 : (byte)0,
      symmetry_flag_2      = sym[2] ? (byte)1 : (byte)0,
      symmetry_flag_3      = sym[3] ? (byte)1 : (byte)0,
    };
  }

  internal static void FreePins(GCHandle[] pins)
  {
    for (var i = 0; i < pins.Length; i++)
    {
      // Entries that were never allocated are skipped, so an array with default handles can be
      // passed without an exception.
      if (pins[i].IsAllocated) pins[i].Free();
    }
  }
}
}
