/*
 * Wraps a boundary-marker identity of module name, face index and cell ordinal as Grasshopper
 * data. Construction, text casts and version 1 reads all pass through SetFromParts, which runs the
 * parts through an engine Terminator before storing them. Write and version 2 reads go the other
 * way, through the engine's byte serialization. Equality and hashing come from the identity
 * struct, so wrappers with matching identities compare equal.
 */
using System;
using System.IO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GH_IO;
using GH_IO.Serialization;

namespace Mivora
{
  /// <summary>
  /// Boundary-marker identity as a Grasshopper <see cref="IGH_Goo"/> wrapper.
  ///
  /// <para>Identity is the triple (module name, face index ∈ 0..5, cell ordinal),
  /// held in a <see cref="TerminatorIdentity"/>. Value equality and
  /// <see cref="GetHashCode"/> delegate to <see cref="TerminatorIdentity"/>.</para>
  /// </summary>
  public class GH_Terminator : IGH_Goo, GH_ISerializable
  {
    private TerminatorIdentity _identity;

    /// <summary>Initializes an empty, invalid Terminator.</summary>
    public GH_Terminator()
    {
      // An empty name and face -1 keep IsValid false until real parts are set.
      _identity.ModuleName = "";
      _identity.FaceIndex = -1;
      _identity.CellOrdinal = -1;
    }

    /// <summary>Initializes a Terminator on the given Module face.</summary>
    public GH_Terminator(GH_ModuleName moduleName, GH_FaceIndex faceIndex)
    {
      this.SetFromParts(moduleName.Name, faceIndex.IntIndex, faceIndex.CellOrdinal);
    }

    /// <summary>Initializes from an existing identity struct. Used by
    /// <see cref="Duplicate"/>.</summary>
    private GH_Terminator(TerminatorIdentity identity)
    {
      this._identity = identity;
    }

    private void SetFromParts(string moduleName, int faceIndex, int cellOrdinal)
    {
      // The engine object is disposed at the end of the block. Module and face are taken from it,
      // while the ordinal is the one passed in.
      using (var t = Terminator.Create(moduleName, faceIndex, cellOrdinal))
      {
        this._identity.ModuleName = t.Module;
        this._identity.FaceIndex = t.FaceIndex;
        this._identity.CellOrdinal = cellOrdinal;
      }
    }

    /// <summary>Creates an engine <see cref="Terminator"/> from the identity triple.
    /// <para>
    /// Caller must <c>using</c> the returned instance.
    /// </para></summary>
    internal Terminator ToEngineTerminator()
    {
      return Terminator.Create(_identity.ModuleName, _identity.FaceIndex, _identity.CellOrdinal);
    }

    /// <summary>The Module this Terminator is placed on.</summary>
    public GH_ModuleName ModuleName
    {
      get { return new GH_ModuleName(this._identity.ModuleName); }
    }

    /// <summary>Face index plus the cell ordinal.</summary>
    public GH_FaceIndex FaceIndex
    {
      get { return this._identity.Face(); }
    }

    /// <summary>Grid direction of the face.</summary>
    public Direction FaceDirection
    {
      // Only the face index goes into this GH_FaceIndex, so the ordinal plays no part in the
      // direction.
      get { return new GH_FaceIndex(this._identity.FaceIndex).Direction; }
    }

    public bool IsValid
    {
      get
      {
        // Validity needs a non-empty name and a face from 0 to 5. The cell ordinal is not checked,
        // so -1 passes.
        if (string.IsNullOrEmpty(this._identity.ModuleName))
          return false;

        if (this._identity.FaceIndex < 0 || this._identity.FaceIndex > 5)
          return false;

        return true;
      }
    }

    public string IsValidWhyNot
    {
      get
      {
        if (string.IsNullOrEmpty(this._identity.ModuleName))
          return "Module name is invalid.";

        if (this._identity.FaceIndex < 0 || this._identity.FaceIndex > 5)
          return "Face index is invalid.";

        return "Terminator is valid.";
      }
    }

    public string TypeName
    {
      get { return "Soltanix 3 Terminator"; }
    }

    public string TypeDescription
    {
      get { return "A boundary-facing marker on a specific module face; "
          + "with Require Terminators, only modules carrying one on the matching face may fill an exposed slot face."; }
    }

    /// <summary>Human-readable form, delegated to
    /// <see cref="TerminatorIdentity.Display"/>.</summary>
    public override string ToString()
    {
      if (!this.IsValid)
        return this.IsValidWhyNot;
      return this._identity.Display();
    }

    public override bool Equals(object obj)
    {
      // Null and objects of any other type are unequal. Same-type comparison uses Matches on the
      // identities.
      var other = obj as GH_Terminator;
      if (other == null)
        return false;
      return this._identity.Matches(other._identity);
    }

    public override int GetHashCode()
    {
      return this._identity.Hash();
    }

    #region Extern

    public IGH_Goo Duplicate()
    {
      // Copy the identity struct directly.
      return new GH_Terminator(this._identity);
    }

    public IGH_GooProxy EmitProxy()
    {
      return null;
    }

    public bool CastFrom(object inputData)
    {
      if (inputData == null)
        return false;

      // Format: "module-name:faceIndex"
      if (inputData.GetType() == typeof(GH_String))
      {
        // Only exact GH_String inputs are parsed, and the text must hold exactly one colon. For
        // example, " Wall : 3 " becomes "Wall" and "3", while "a:b:c" is rejected.
        string stringData = ((GH_String)inputData).Value;
        if (stringData == null)
          return false;
        stringData = stringData.Trim();

        if (!stringData.Contains(":"))
          return false;

        string[] blocks = stringData.Split(':');
        if (blocks.Length != 2)
          return false;

        string valueModule = blocks[0].Trim();
        string valueFace = blocks[1].Trim();

        var name = new GH_ModuleName(valueModule);
        var index = new GH_FaceIndex();
        // Both the face and the name are checked before SetFromParts, so a rejected string leaves
        // this Terminator unchanged.
        if (!index.CastFrom(valueFace))
          return false;

        if (!name.IsValid)
          return false;

        this.SetFromParts(name.Name, index.IntIndex, index.CellOrdinal);
        // The result is IsValid on the stored identity, so a face outside 0..5 still yields false.
        return IsValid;
      }

      return false;
    }

    public bool CastTo<T>(out T target)
    {
      if (typeof(T) == typeof(string))
      {
        // Both string targets use ToString, so an invalid Terminator casts to its IsValidWhyNot
        // text.
        target = (T)(object)this.ToString();
        return true;
      }
      if (typeof(T) == typeof(GH_String))
      {
        target = (T)(object)new GH_String(this.ToString());
        return true;
      }

      target = default(T);
      return false;
    }

    public object ScriptVariable()
    {
      return this;
    }

    public bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      // Always writes version 2, the engine's own byte form; version 1 is only read.
      writer.SetInt32("FormatVersion", 2);
      using (var t = ToEngineTerminator())
      {
        writer.SetByteArray("EngineData", t.Serialize());
      }
      return true;
    }

    public bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      if (!reader.ItemExists("FormatVersion")) return false;

      int version = reader.GetInt32("FormatVersion");
      // A missing FormatVersion returns false. Version 1 rebuilds from separate name and face keys
      // through SetFromParts, version 2 copies all three parts from the deserialized engine
      // object, and any other version throws.
      if (version == 1)
      {
        // v1: ModuleName and FaceIndex stored separately.
        var moduleName = new GH_ModuleName(reader.GetString("ModuleName"));
        // The ordinal here comes from the GH_FaceIndex built from the stored integer.
        var faceIndex = new GH_FaceIndex(reader.GetInt32("FaceIndex"));
        SetFromParts(moduleName.Name, faceIndex.IntIndex, faceIndex.CellOrdinal);
      }
      else if (version == 2)
      {
        using (var engineT = Terminator.Deserialize(reader.GetByteArray("EngineData")))
        {
          _identity.ModuleName = engineT.Module;
          _identity.FaceIndex = engineT.FaceIndex;
          _identity.CellOrdinal = engineT.CellOrdinal;
        }
      }
      else
      {
        throw new InvalidDataException(
            $"Unsupported GH_Terminator format version {version}. Expected 1 or 2.");
      }
      return true;
    }

    #endregion
  }
}
