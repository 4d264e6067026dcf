/*
 * Holds one side of a module as an integer from 0 to 5, plus a cell ordinal in which -1 means the
 * face is not tied to a specific cell. Input casts accept integers, floored numbers and text read
 * by TryParse. ToString writes the same text form back, so "+X3" round-trips to index 0 with
 * ordinal 3. Equality, hashing and ordering all use both fields, so +X and +X0 are distinct
 * values. Instances are mutable, and the copy constructor or Duplicate gives an independent value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Mivora;

namespace Mivora
{
  /// <summary>
  /// Represents an index of a face of a module.
  /// Can be one of 6 values: 0 => +X, 1 => +Y, 2 => +Z, 3 => -X, 4 => -Y, 5 => -Z
  /// </summary>
  public class GH_FaceIndex : IGH_Goo, GH_ISerializable, IComparable
  {
    /// <summary>
    /// -1 means undefined. IsValid accepts only 0 to Count - 1.
    /// </summary>
    public int IntIndex;
    /// <summary>
    /// -1 means no cell ordinal. Any value below -1 makes the index invalid.
    /// </summary>
    public int CellOrdinal;

    public GH_FaceIndex()
    {
      IntIndex = -1;
      CellOrdinal = -1;
    }
    public GH_FaceIndex(int index)
    {
      IntIndex = index;
      CellOrdinal = -1;
    }
    public GH_FaceIndex(GH_FaceIndex faceIndex)
    {
      IntIndex = faceIndex.IntIndex;
      CellOrdinal = faceIndex.CellOrdinal;
    }

    /// <summary>
    /// Each of these accessors returns a new instance with no cell ordinal, so callers can change
    /// the result freely.
    /// </summary>
    public static GH_FaceIndex XPositive
    {
      get { return new GH_FaceIndex(0); }
    }
    public static GH_FaceIndex YPositive
    {
      get { return new GH_FaceIndex(1); }
    }
    public static GH_FaceIndex ZPositive
    {
      get { return new GH_FaceIndex(2); }
    }
    public static GH_FaceIndex XNegative
    {
      get { return new GH_FaceIndex(3); }
    }
    public static GH_FaceIndex YNegative
    {
      get { return new GH_FaceIndex(4); }
    }
    public static GH_FaceIndex ZNegative
    {
      get { return new GH_FaceIndex(5); }
    }
    public GH_FaceIndex GetOpposite()
    {
      if (!IsValid) throw new InvalidOperationException("Cannot take the opposite of an invalid Face Index: " + this.IsValidWhyNot);
      // Adding 3 modulo 6 maps each positive axis to its negative and back: 1 (+Y) becomes 4 (-Y),
      // and 4 becomes 7 % 6 = 1. The result has ordinal -1, because the int constructor drops the
      // cell ordinal.
      return new GH_FaceIndex((IntIndex + 3) % Count);
    }


    public IGH_Goo Duplicate()
    {
      return new GH_FaceIndex(this);
    }

    public bool CastFrom(object inputData)
    {
      if (inputData is null) return false;
      if (inputData.GetType() == typeof(GH_Integer))
      {
        int inputInt = ((GH_Integer)inputData).Value;
        // Only 0 to 5 is accepted, and a successful integer or number cast clears any cell
        // ordinal.
        if (inputInt < 0 || inputInt > 5) return false;
        IntIndex = inputInt;
        CellOrdinal = -1;
        return true;
      }
      if (inputData.GetType() == typeof(GH_Number))
      {
        double inputDouble = ((GH_Number)inputData).Value;
        // Floors rather than rounds: 2.7 becomes 2 (+Z), while -0.5 becomes -1 and is rejected.
        int inputInt = (int)Math.Floor(inputDouble);
        if (inputInt < 0 || inputInt > 5) return false;
        IntIndex = inputInt;
        CellOrdinal = -1;
        return true;
      }
      if (inputData.GetType() == typeof(GH_String))
      {
        if (!TryParse(((GH_String)inputData).Value, out int parsedIndex, out int parsedOrdinal)) return false;
        IntIndex = parsedIndex;
        CellOrdinal = parsedOrdinal;
        return true;
      }

      if (inputData.GetType() == typeof(string))
      {
        if (!TryParse((string)inputData, out int parsedIndex, out int parsedOrdinal)) return false;
        IntIndex = parsedIndex;
        CellOrdinal = parsedOrdinal;
        return true;
      }

      return false;
    }

    public bool IsValid => IntIndex >= 0 && IntIndex < Count && CellOrdinal >= -1;

    public string IsValidWhyNot
    {
      get
      {
        if (IntIndex == -1) return "Face Index was not defined";
        if (IntIndex < 0 || IntIndex > 5) return $"Face Index {IntIndex} is not within 0 and 5.";
        if (CellOrdinal < -1) return $"Face Index cell ordinal {CellOrdinal} is below -1.";
        return "Valid";
      }
    }

    public string TypeName => "Soltanix 3 Face Index";
    public string TypeDescription => "Index of a Soltanix 3 Module Face.";

    public bool CastTo<T>(out T target)
    {
      // An invalid index casts to nothing, so no target ever receives -1 or an out-of-range
      // number. Integer and number targets carry only IntIndex and drop the cell ordinal.
      if (IsValid)
      {
        if (typeof(T) == typeof(GH_Integer))
        {
          target = (T)(object)new GH_Integer(IntIndex);
          return true;
        }
        if (typeof(T) == typeof(GH_Number))
        {
          target = (T)(object)new GH_Number(IntIndex);
          return true;
        }
        if (typeof(T) == typeof(string))
        {
          target = (T)(object)ToString();
          return true;
        }
        if (typeof(T) == typeof(GH_String))
        {
          target = (T)(object)new GH_String(ToString());
          return true;
        }
      }
      target = default(T);
      return false;
    }

    public object ScriptVariable()
    {
      return this;
    }

    public bool Write(GH_IWriter writer)
    {
      writer.SetInt32("FormatVersion", 4);
      writer.SetInt32("Index", IntIndex);
      writer.SetInt32("CellOrdinal", CellOrdinal);
      return true;
    }

    public bool Read(GH_IReader reader)
    {
      if (!reader.ItemExists("FormatVersion")) return false;
      int formatVersion = reader.GetInt32("FormatVersion");
      if (formatVersion < 1 || formatVersion > 4)
      {
        throw new InvalidDataException($"Unsupported GH_FaceIndex format version {formatVersion}. Expected 1, 2, 3 or 4.");
      }

      int index = reader.GetInt32("Index");
      // An out-of-range index returns false before either field is assigned, so the current values
      // stay as they were.
      if (index < 0 || index > 5) return false;
      IntIndex = index;
      // Before version 4 the ordinal is not stored directly and is taken from
      // FaceCellOrdinal.FromLegacyArchive.
      CellOrdinal = formatVersion >= 4 ? reader.GetInt32("CellOrdinal") : FaceCellOrdinal.FromLegacyArchive(reader);
      return true;
    }

    public IGH_GooProxy EmitProxy()
    {
      return null;
    }

    public Direction Direction {
      get
      {
        // Throws rather than returning a default, so callers must check IsValid first. The byte
        // cast loses nothing, because validity limits IntIndex to 0 to 5.
        if (!IsValid) throw new InvalidOperationException($"Invalid face index: {IntIndex}");
        return new Direction { FaceIndex = (byte)IntIndex };
      }
    }

    public override string ToString()
    {
      if (!IsValid) return IsValidWhyNot;
      string dirText;
      switch (IntIndex)
      {
        case 0: dirText = "+X"; break;
        case 1: dirText = "+Y"; break;
        case 2: dirText = "+Z"; break;
        case 3: dirText = "-X"; break;
        case 4: dirText = "-Y"; break;
        case 5: dirText = "-Z"; break;
        default: return "Undefined";
      }
      // The ordinal is appended directly after the code: index 3 with ordinal 2 gives "-X2", which
      // TryParse reads back to the same two values.
      return CellOrdinal < 0 ? dirText : dirText + CellOrdinal;
    }

    public override bool Equals(object obj)
    {
      return obj is GH_FaceIndex index && IntIndex == index.IntIndex && CellOrdinal == index.CellOrdinal;
    }

    public override int GetHashCode()
    {
      // Combines both fields so that hashing agrees with Equals.
      return (-2134847229 + IntIndex.GetHashCode()) * -1521134295 + CellOrdinal.GetHashCode();
    }

    public int CompareTo(object other)
    {
      // Sorts by face index and then by cell ordinal, so +X (ordinal -1) comes before +X0. Null
      // sorts before any instance.
      if (other is null) return 1;
      if (!(other is GH_FaceIndex otherIx)) throw new ArgumentException("Object must be of type GH_FaceIndex, got " + other.GetType().Name, nameof(other));
      int compared = IntIndex.CompareTo(otherIx.IntIndex);
      if (compared == 0) return CellOrdinal.CompareTo(otherIx.CellOrdinal);
      return compared;
    }

    /// <summary>
    /// Builds a new list on each access, so callers may keep or change the instances without
    /// affecting later calls.
    /// </summary>
    public static IEnumerable<GH_FaceIndex> AllFaceIndices
    {
      get
      {
        var list = new List<GH_FaceIndex>();
        for (int i = 0; i < Count; i++) { list.Add(new GH_FaceIndex(i)); }
        return list;
      }
    }
    public static int Count
    {
      get { return 6; }
    }

    // Accepts bare indices (0-5), direction codes ("+Z"), and "<code><ordinal>" cell addresses ("+X0").
    internal static bool TryParse(string raw, out int index, out int cellOrdinal)
    {
      cellOrdinal = -1;
      string text = raw;
      // A bare number must already lie in 0 to 5. "7" fails here and, being one character long,
      // then fails in the switch.
      if (int.TryParse(text, out index) && index >= 0 && index < Count) return true;

      // Strip a trailing cell ordinal ("+X0" -> "+X" + 0).
      if (text != null && text.Length > 1)
      {
        // Scans back over trailing digits but always keeps the first character, so the sign or
        // axis letter survives. "X12" gives ordinal 12 and the text "X", while "12" gives ordinal
        // 2 and the text "1", which the switch rejects.
        int digitStart = text.Length;
        while (digitStart > 1 && char.IsDigit(text[digitStart - 1])) digitStart--;
        if (digitStart < text.Length)
        {
          if (!int.TryParse(text.Substring(digitStart), out cellOrdinal)) return false;
          text = text.Substring(0, digitStart);
        }
      }

      // A null string reaches the default case and fails. An unsigned letter means the positive
      // direction, and a negative direction needs the minus sign.
      switch (text)
      {
        case "+X":
        case "+x":
        case "X":
        case "x":
          index = 0;
          return true;
        case "+Y":
        case "+y":
        case "Y":
        case "y":
          index = 1;
          return true;
        case "+Z":
        case "+z":
        case "Z":
        case "z":
          index = 2;
          return true;
        case "-X":
        case "-x":
          index = 3;
          return true;
        case "-Y":
        case "-y":
          index = 4;
          return true;
        case "-Z":
        case "-z":
          index = 5;
          return true;
        default: return false;
      }
    }
  }
}
