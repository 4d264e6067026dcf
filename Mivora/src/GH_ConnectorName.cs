/*
 * Holds a connector name as a Grasshopper value together with a validity flag computed when it is
 * set. Text input is lowercased and trimmed, then rejected when empty or when the native engine
 * reports it reserved. A name taken from a GH_Connector is copied as it is. Documents store only
 * the name with format version 1, and loading parses it again, so validity is recomputed. Names
 * compare, sort and hash by their text together with the flag.
 */
using _Environment = System.Environment;

using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Mivora.Sdk;

#region class GH_ConnectorName

namespace Mivora
{
    /// <summary>
    /// class <c>GH_ConnectorName</c>
    /// </summary>
    public class GH_ConnectorName : IGH_Goo, GH_ISerializable, IComparable
    {
        #region private members

        private string _name;
        private bool _isValid;

        #endregion private members

        #region ctor

        public GH_ConnectorName()
        {
            // The placeholder text is never shown, since ToString prints the invalid reason while
            // the flag is false.
            _name = "Invalid";
            _isValid = false;
        }

        public GH_ConnectorName(string str)
        {
            _isValid = ParseString(str, out _name);
        }

        public GH_ConnectorName(GH_ConnectorName connectorName)
        {
            _name = connectorName.Name;
            _isValid = connectorName.IsValid;
        }

        private static bool ParseString(string name, out string stringName)
        {
            // Null or empty input still leaves an empty name, so Name is never null after parsing.
            if (name is null || name.Length == 0)
            {
                stringName = "";
                return false;
            }

            // Lowercases before trimming, and the reserved check runs on the normalized text.
            stringName = name.ToLowerInvariant().Trim();
            return !SoltanixNative.ConnectorNameIsReserved(stringName);
        }
        #endregion ctor

        #region public methods

        #region Grasshopper

        public IGH_Goo Duplicate()
        {
            return new GH_ConnectorName(this);
        }

        public bool CastFrom(object inputData)
        {
            if (inputData == null) return false;
            if (inputData.GetType() == typeof(GH_String))
            {
                var goo = (GH_String)inputData;
                _isValid = ParseString(goo.Value, out _name);
                return _isValid;
            }
            else if (inputData.GetType() == typeof(GH_Connector))
            {
                // A connector's name is taken without the reserved check, and only an empty name
                // makes it invalid.
                var goo = (GH_Connector)inputData;
                _name = goo.Name;
                _isValid = !string.IsNullOrEmpty(_name);
                return _isValid;
            }
            return false;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string))
            {
                target = (T)Name.Clone();
                return true;
            }

            if (typeof(T) == typeof(GH_String))
            {
                GH_String temp = new GH_String(Name);
                target = (T)temp.Duplicate();
                return true;
            }

            target = default;
            return false;
        }

        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("FormatVersion", 1);
            writer.SetString("Name", Name);
            return true;
        }
        public bool Read(GH_IReader reader)
        {
            if (!reader.ItemExists("FormatVersion")) return false;
            var formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != 1)
                throw new InvalidDataException(
                    $"Unsupported GH_ConnectorName format version {formatVersion}. Expected 1.");

            var name = reader.GetString("Name");
            // The flag is recomputed from the stored text, so a name that no longer parses loads
            // as invalid, yet Read still reports success.
            _isValid = ParseString(name, out _name);
            return true;
        }
        #endregion Grasshopper

        #endregion public methods

        #region public properties

        public bool IsValid => _isValid;

        public string IsValidWhyNot => "Connector Name is invalid.";

        public string TypeName => "Soltanix 3 Connector Name";

        public string TypeDescription => "Name of a Soltanix 3 Connector type.";

        public string Name => _name;

        #endregion public properties

        #region internal methods

        public override string ToString()
        {
            if (!IsValid) return IsValidWhyNot;
            return Name;
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;

            // Null and other types sort before any connector name.
            if (obj is not GH_ConnectorName goo)
                return 1;

            // string.CompareTo uses the current culture's comparison, not ordinal order.
            return Name.CompareTo(goo.Name);
        }

        #region equality

        public override bool Equals(object obj)
        {
            // Validity takes part, so the same text with a different flag is unequal; GetHashCode
            // mixes the same two values.
            return obj is GH_ConnectorName goo && Name == goo.Name && _isValid == goo._isValid;
        }

        public override int GetHashCode()
        {
            var hashCode = 78678039;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + _isValid.GetHashCode();
            return hashCode;
        }
        #endregion equality

        #endregion internal methods

    }
}

#endregion class GH_ConnectorName
