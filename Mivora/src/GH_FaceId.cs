/*
 * Pairs a module name with a face index so that one side of one module can be referenced, stored
 * in Grasshopper archives and compared. Values arrive through CastFrom: a module yields a wildcard
 * meaning every face, and text of the form name:face has its face part parsed by GH_FaceIndex. A
 * wildcard is never valid, and ExpandWildcards must turn it into six explicit faces before the
 * identifiers are used. Equality, hashing and text output all treat a wildcard as its module name
 * alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Mivora;

namespace Mivora
{
  /// <summary>
  /// Represents a unique identifier of a specific face of a specific module.
  /// Consists of a module name alongside a face index.
  /// A wildcard face stands for all faces of the module and must be expanded before use.
  /// </summary>
  public class GH_FaceId : IGH_Goo, GH_ISerializable
  {
    /// <summary>
    /// When true, Equals, GetHashCode and ToString ignore the face index, and IsValid is false.
    /// </summary>
    public bool IsAny = false;
    public GH_ModuleName GH_ModuleName { get; internal set; }
    public GH_FaceIndex GH_FaceIndex { get; internal set; }
    /// <summary>
    /// Starts with an undefined face index of -1, so the identifier stays invalid until a cast or a
    /// read fills it.
    /// </summary>
    public GH_FaceId()
    {
      GH_ModuleName = new GH_ModuleName();
      GH_FaceIndex = new GH_FaceIndex();
    }
    /// <summary>
    /// Keeps the given objects rather than copies, so later changes to them show through this
    /// identifier.
    /// </summary>
    public GH_FaceId(GH_ModuleName moduleName, GH_FaceIndex faceIndex)
    {
      GH_ModuleName = moduleName;
      GH_FaceIndex = faceIndex;
    }
    /// <summary>
    /// Copies both parts, so the copy can change without touching the source; Duplicate relies on
    /// this.
    /// </summary>
    public GH_FaceId(GH_FaceId other)
    {
      GH_ModuleName = new GH_ModuleName(other.GH_ModuleName);
      GH_FaceIndex = new GH_FaceIndex(other.GH_FaceIndex);
      IsAny = other.IsAny;
    }

    public IGH_Goo Duplicate()
    {
      return new GH_FaceId(this);
    }

    public bool CastFrom(object inputData)
    {
      if (inputData is null)
      {
        return false;
      }

      // A module becomes a wildcard. Face index 0 is only a placeholder, since IsAny makes the
      // checks skip it.
      if (inputData is GH_Module module)
      {
        GH_ModuleName = new GH_ModuleName(module.GH_ModuleName);
        GH_FaceIndex = new GH_FaceIndex(0);
        IsAny = true;
        return true;
      }

      if (inputData.GetType() == typeof(GH_String))
      {
        string stringInput = ((GH_String)inputData).Value;
        if (stringInput is null) return false;
        // Text such as "Box:+X0" splits into the name "Box" and the face "+X0". Text with no
        // colon, or with more than one as in "a:b:c", is rejected.
        if (stringInput.Contains(":"))
        {
          string[] parts = stringInput.Split(':');
          if (parts.Length != 2) return false;

          string specificModuleName = parts[0].Trim();
          string specificFaceIndex = parts[1].Trim();
          GH_FaceIndex faceIx = new GH_FaceIndex();

          if (faceIx.CastFrom(new GH_String(specificFaceIndex)))
          {
            // Reserved names are compared in lower case, so any casing of a reserved name is
            // refused.
            if (SoltanixNative.ModuleNameIsReserved(specificModuleName.ToLowerInvariant().Trim())) return false;

            GH_ModuleName = new GH_ModuleName(specificModuleName);
            GH_FaceIndex = faceIx;
            IsAny = false;
            // Returns IsValid rather than true, so an invalid module name still fails the cast
            // after the fields are set.
            return IsValid;
          }
        }
      }

      return false;
    }

    public Direction Direction => GH_FaceIndex.Direction;

    public bool CastTo<T>(out T target)
    {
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
      target = default(T);
      return false;
    }

    public object ScriptVariable()
    {
      return this;
    }

    /// <summary>
    /// A wildcard is written with its placeholder index 0 next to the IsAny flag, which marks the
    /// index as meaningless on read.
    /// </summary>
    public bool Write(GH_IWriter writer)
    {
      writer.SetInt32("FormatVersion", 4);
      writer.SetString("Name", GH_ModuleName.Name);
      writer.SetInt32("Index", GH_FaceIndex.IntIndex);
      writer.SetInt32("CellOrdinal", GH_FaceIndex.CellOrdinal);
      writer.SetBoolean("IsAny", IsAny);
      return true;
    }

    public bool Read(GH_IReader reader)
    {
      if (!reader.ItemExists("FormatVersion"))
      {
        return false;
      }

      int formatVersion = reader.GetInt32("FormatVersion");
      if (formatVersion < 1 || formatVersion > 4)
      {
        throw new InvalidDataException($"Unsupported GH_FaceId format version {formatVersion}. Expected 1, 2, 3 or 4.");
      }

      GH_ModuleName = new GH_ModuleName(reader.GetString("Name"));
      GH_FaceIndex = new GH_FaceIndex(reader.GetInt32("Index"));
      // Archives before version 4 have no CellOrdinal entry, so the ordinal comes from
      // FaceCellOrdinal.FromLegacyArchive. Version 1 archives have no IsAny entry and load as
      // explicit faces.
      GH_FaceIndex.CellOrdinal = formatVersion >= 4 ? reader.GetInt32("CellOrdinal") : FaceCellOrdinal.FromLegacyArchive(reader);
      IsAny = formatVersion >= 2 && reader.GetBoolean("IsAny");
      return true;
    }

    public string IsValidWhyNot => IsAny ? "Wildcard Face - must be expanded into explicit faces before use." : $"Module Name validity: {GH_ModuleName.IsValidWhyNot}; Face Index validity: {GH_FaceIndex.IsValidWhyNot}";

    public string TypeName => "Soltanix 3 Face";
    public string TypeDescription => "A unique identifier of a Soltanix 3 Module Face.";

    public bool IsValid => !IsAny && GH_ModuleName.IsValid && GH_FaceIndex.IsValid;

    public override string ToString()
    {
      if (IsAny) return $"{GH_ModuleName}:*";
      if (!IsValid) return IsValidWhyNot;
      return $"{GH_ModuleName}:{GH_FaceIndex}";
    }

    public IGH_GooProxy EmitProxy()
    {
      return null;
    }

    /// <summary>
    /// Two wildcards of the same module are equal whatever their face indices. This matches
    /// GetHashCode, which hashes only the name for a wildcard.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!(obj is GH_FaceId other)) return false;
      if (IsAny != other.IsAny) return false;
      if (!GH_ModuleName.Equals(other.GH_ModuleName)) return false;
      if (!IsAny && !GH_FaceIndex.Equals(other.GH_FaceIndex)) return false;
      return true;
    }

    public override int GetHashCode()
    {
      int hashCode = -1802172230;
      hashCode = hashCode * -1521134295 + EqualityComparer<GH_ModuleName>.Default.GetHashCode(GH_ModuleName);
      if (IsAny) return hashCode * -1521134295 + 1;
      return hashCode * -1521134295 + EqualityComparer<GH_FaceIndex>.Default.GetHashCode(GH_FaceIndex);
    }

    /// <summary>
    /// Each wildcard is replaced by six faces, 0 through 5, each with a fresh copy of the module
    /// name and a cell ordinal of -1. Null and explicit entries pass through in order. For example,
    /// [A:*, B:+Y] becomes seven entries with wildcardCount 1.
    /// </summary>
    public static List<GH_FaceId> ExpandWildcards(IEnumerable<GH_FaceId> source, out int wildcardCount)
    {
      List<GH_FaceId> expanded = new List<GH_FaceId>();
      wildcardCount = 0;
      foreach (GH_FaceId item in source)
      {
        if (item is null)
        {
          expanded.Add(item);
          continue;
        }

        if (item.IsAny)
        {
          wildcardCount += 1;
          foreach (GH_FaceIndex faceIndex in GH_FaceIndex.AllFaceIndices)
          {
            expanded.Add(new GH_FaceId(new GH_ModuleName(item.GH_ModuleName), faceIndex));
          }
          continue;
        }

        expanded.Add(item);
      }

      return expanded;
    }

  }
}
