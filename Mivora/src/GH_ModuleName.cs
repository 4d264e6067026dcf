/*
 * Holds a module name normalized to lower case and trimmed, together with a validity flag computed
 * once by ParseString whenever the name is set. The constructors, the Grasshopper casts and
 * document reading all go through ParseString, so the rules for a name live in one place. CastFrom
 * turns text, modules, tree paths and numbers into names, and CastTo hands the name back as text.
 * Equality and hashing use both the name and the flag, which lets instances act as keys in hash
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace Mivora
{
    public class GH_ModuleName : IGH_Goo, GH_IO.GH_ISerializable, IComparable
    {
        /// <summary>
        /// Always stored after ParseString's normalization, and never null once a constructor has
        /// run.
        /// </summary>
        private string _name;
        /// <summary>
        /// Cached result of ParseString; IsValid returns it directly instead of parsing the name
        /// again.
        /// </summary>
        private bool _isValid;

        public GH_ModuleName()
        {
            _name = "";
            _isValid = false;
        }

        public GH_ModuleName(string str)
        {
            // The out parameter writes straight into _name, so an invalid input still leaves its
            // normalized text available for IsValidWhyNot.
            _isValid = ParseString(str, out _name);
        }

        public GH_ModuleName(GH_ModuleName moduleName)
        {
            _name = moduleName.Name;
            _isValid = moduleName.IsValid;
        }

        /// <summary>
        /// Returns whether the name is usable and always assigns stringName; null and empty input
        /// both give an empty name and false.
        /// </summary>
        private static bool ParseString(string name, out string stringName)
        {
            if (name == null) {
                stringName = "";
                return false;
            }

            if (name.Length == 0) {
                stringName = "";
                return false;
            }

            // Lower-casing happens before trimming, so "  Foo " becomes "foo", and a name made
            // only of whitespace fails the next check.
            stringName = name.ToLowerInvariant().Trim();
            if (stringName.Length == 0) {
                return false;
            }

            // Names that SoltanixNative treats as reserved module names are accepted here, which
            // lets stored or native-generated names load; the string cast below rejects them
            // separately.
            if (SoltanixNative.ModuleNameIsReserved(stringName)) {
                return true;
            }

            // Any other name is rejected only when it matches a reserved connector name.
            return !SoltanixNative.ConnectorNameIsReserved(stringName);
        }

        #region Grasshopper communication

        // https://developer.rhino3d.com/guides/grasshopper/creating-a-valid-worker-for-a-custom-types/#example-3-strings-in-detail

        public IGH_Goo Duplicate()
        {
            return new GH_ModuleName(this);
        }

        public bool CastFrom(object inputData)
        {
            if (inputData == null) {
                return false;
            }

            // Exact type checks: a subclass of a listed Goo type falls through and the method
            // returns false.
            if (inputData.GetType() == typeof(GH_String)) {
                GH_String inputModuleName = (GH_String)inputData;
                // Text typed by a user must pass ParseString and must also not be a reserved
                // module name, unlike the string constructor.
                _isValid = ParseString(inputModuleName.Value, out _name) && !SoltanixNative.ModuleNameIsReserved(_name);
                return _isValid;
            }

            if (inputData.GetType() == typeof(GH_Module)) {
                // Copies the module's name and flag as they are, without parsing them again.
                GH_ModuleName moduleName = ((GH_Module)inputData).GH_ModuleName;
                _name = moduleName.Name;
                _isValid = moduleName.IsValid;

                return _isValid;
            }

            // Sanitizing, restricting, what the outputs can be, might not be a good idea, since
            // the input could use the value to set different variables than just a name.
            // The DataTree path is a nice input shortcut.
            if (inputData.GetType() == typeof(GH_StructurePath)) {
                GH_StructurePath inPathStructure = (GH_StructurePath)inputData;
                // The path {0;2} becomes "module-0-2", which then goes through the same
                // normalization as any other text.
                string pathName = "module-" + string.Join("-", inPathStructure.Value.Indices);
                _isValid = ParseString(pathName, out _name);
                return _isValid;
            }

            // Same as the GH_StructurePath.
            if (inputData.GetType() == typeof(GH_Number)) {
                double number = ((GH_Number)inputData).Value;
                // The invariant culture keeps the decimal point as "." in every locale, so 3.5
                // always gives "module-3.5".
                string numberName = "module-" + number.ToString(CultureInfo.InvariantCulture);
                _isValid = ParseString(numberName, out _name);
                return _isValid;
            }

            if (inputData.GetType() == typeof(GH_Integer)) {
                int number = ((GH_Integer)inputData).Value;
                string numberName = "module-" + number.ToString(CultureInfo.InvariantCulture);
                _isValid = ParseString(numberName, out _name);
                return _isValid;
            }

            return false;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string)) {
                // String.Clone returns an object, and that lets the compiler accept the cast to
                // the generic T.
                target = (T)(Name.Clone());
                return true;
            }

            if (typeof(T) == typeof(GH_String)) {
                GH_String convert = new GH_String(Name);
                target = (T)convert.Duplicate();
                return true;
            }

            // Set the parameter to null before returning false.
            // Null is the value associated with unassigned variables.
            target = default(T);
            return false;
        }

        public object ScriptVariable() { return this; }

        #endregion

        #region Grasshopper persistance

        // Make sure the version number is assigned correctly when you modify the contents of the file.
        public bool Write(GH_IWriter writer)
        {
            // Raise this number whenever the stored fields change; Read rejects any other version.
            writer.SetInt32("FormatVersion", 1);
            writer.SetString("Name", Name);

            return true;
        }

        public bool Read(GH_IReader reader)
        {
            // A missing version means the data is not a module name, so the method reports failure
            // instead of throwing.
            if (!reader.ItemExists("FormatVersion")) {
                return false;
            }

            int formatVersion = reader.GetInt32("FormatVersion");
            if (formatVersion != 1) {
                throw new InvalidDataException(
                    $"Unsupported {nameof(GH_ModuleName)} format version {formatVersion}. Expected 1.");
            }

            string name = reader.GetString("Name");
            // Validity is worked out again from the stored text rather than being saved, so it
            // follows the current parsing rules.
            _isValid = ParseString(name, out _name);

            return true;
        }

        #endregion

        #region Grasshopper interface requirements

        public bool IsValid => _isValid;

        /// <summary>
        /// Assumes the name is invalid: for a valid name it would still return the
        /// reserved-character message.
        /// </summary>
        public string IsValidWhyNot
        {
            get
            {
                if (_name.Length == 0) {
                    return "The Module Name is empty.";
                }

                if (SoltanixNative.ModuleNameIsReserved(_name)) {
                    return "The Module Name \"" + _name + "\" uses the character reserved for generated identities.";
                }

                return "The Module Name \"" + _name + "\" uses a reserved character.";
            }
        }

        public string TypeName => "Soltanix 3 Module Name";

        public string TypeDescription => "Name of a Soltanix 3 Module.";

        #endregion

        public string Name => _name;

        public override string ToString()
        {
            if (!IsValid) {
                return IsValidWhyNot;
            }

            return Name;
        }

        public IGH_GooProxy EmitProxy() { return null; }

        #region Equality

        public int CompareTo(object obj)
        {
            if (obj == null) {
                return 1;
            }

            GH_ModuleName moduleName = obj as GH_ModuleName;
            if (moduleName == null) {
                return 1;
            }

            // String.CompareTo uses the current culture; null and objects of other types sort
            // before this instance.
            return Name.CompareTo(moduleName.Name);
        }

        /// <summary>
        /// Two names with the same text but different validity are not equal, which matches the
        /// hash below.
        /// </summary>
        public override bool Equals(object obj)
        {
            var moduleName = obj as GH_ModuleName;
            return moduleName != null &&
                   Name == moduleName.Name &&
                   _isValid == moduleName._isValid;
        }

        /// <summary>
        /// Combines the name hash and the flag with a prime multiplier, so equal instances always
        /// get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 78678039;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + _isValid.GetHashCode();
            return hashCode;
        }

        #endregion
    }
}
