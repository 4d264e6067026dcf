/*
 * Loads the plug-in's icon bitmaps from resources embedded in its own assembly and exposes each
 * one as a static read-only field. Every field is filled once, when the type initializes, by
 * calling GetBitmap with a resource name or GetHiresBitmap with the same name plus a "-hires"
 * suffix. Both helpers read the manifest resource stream, decode it, and return an independent
 * copy, or null when the resource is absent or cannot be decoded. Nothing is loaded lazily and
 * nothing is reloaded, so a missing icon stays null for the life of the process.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Mivora
{
/// <summary>
/// Holds shared, process-wide images: each field references one Bitmap instance that every reader
/// receives, so a caller that disposes an icon breaks it for all other users; this class never
/// disposes them itself.
/// </summary>
internal static class Properties
{
    /// <summary>
    /// Looks the name up in the assembly that contains this class, exactly as written with no
    /// namespace prefix added, and yields null when no embedded resource has that logical name;
    /// manifest resource lookup is case-sensitive, so the names must match in case too.
    /// </summary>
    private static Stream GetStream(string resourceName) => Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

    #region private static Bitmap GetBitmap(string resourceName)
    /// <summary>
    /// Returns a decoded copy of the named resource, or null when the resource is missing or is not
    /// a readable image, so every caller must check the result before drawing it.
    /// </summary>
    private static Bitmap GetBitmap(string resourceName)
    {
        // A using block over a null stream is legal and disposes nothing, so the missing-resource
        // case still reaches the check below.
        using (var stream = GetStream(resourceName))
        {
            // Returning here avoids handing null to the Bitmap constructor; the result is the same
            // null a decode failure gives, so callers cannot tell a missing resource from an
            // unreadable one.
            if (stream == null) return null;
            try
            {
                // A Bitmap built straight from a stream needs that stream to stay open for as long
                // as the bitmap lives; copying into a second Bitmap gives an image that owns its
                // pixels, so both the stream and the decoded original can be disposed when this
                // block exits.
                using (var original = new Bitmap(stream))
                    return new Bitmap(original);
            }
            catch
            {
                // Any decode or copy failure becomes null instead of an exception; since these
                // helpers run inside static field initializers, an escaping exception would
                // surface as a TypeInitializationException on every later access to any icon in
                // this class.
                return null;
            }
        }
    }
    #endregion
    #region private static Bitmap GetHiresBitmap(string resourceName)
    /// <summary>
    /// Same loading and copying as GetBitmap, but for the high-resolution twin of a resource, whose
    /// embedded name is the base name followed by "-hires".
    /// </summary>
    private static Bitmap GetHiresBitmap(string resourceName)
    {
        // For example, GetHiresBitmap("solver") reads the resource named "solver-hires"; callers
        // pass the base name without the suffix.
        using (var stream = GetStream(resourceName + "-hires"))
        {
            // A missing "-hires" resource is not replaced by the standard image; the field simply
            // stays null.
            if (stream == null) return null;
            try
            {
                using (var original = new Bitmap(stream))
                    return new Bitmap(original);
            }
            catch
            {
                return null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Static initializers run in the order written, each opening and decoding one resource, and
    /// all of them finish before any field of the class is first read; the runtime may run them
    /// earlier, since the class has no static constructor. Because the fields are read-only, an
    /// icon that failed to load cannot be reloaded later.
    /// </summary>
    public static readonly Bitmap assembly_construct = GetBitmap("assembly-construct");
    public static readonly Bitmap assembly_deconstruct = GetBitmap("assembly-deconstruct");
    public static readonly Bitmap assembly_dissolve = GetBitmap("assembly-dissolve");
    public static readonly Bitmap assembly_parameter = GetBitmap("assembly-parameter");
    public static readonly Bitmap audit = GetBitmap("audit");
    public static readonly Bitmap connector_deconstruct = GetBitmap("connector-deconstruct");
    public static readonly Bitmap connector_from_face = GetBitmap("connector-from-face");
    public static readonly Bitmap connector_from_point = GetBitmap("connector-from-point");
    public static readonly Bitmap connector_name_parameter = GetBitmap("connector-name-parameter");
    public static readonly Bitmap connector_pair_construct = GetBitmap("connector-pair-construct");
    public static readonly Bitmap connector_pair_deconstruct = GetBitmap("connector-pair-deconstruct");
    public static readonly Bitmap connector_pair_parameter = GetBitmap("connector-pair-parameter");
    public static readonly Bitmap connector_parameter = GetBitmap("connector-parameter");
    public static readonly Bitmap connectors_suggest_from_geometry = GetBitmap("connectors-suggest-from-geometry");
    public static readonly Bitmap connectors_suggest_from_voxels = GetBitmap("connectors-suggest-from-voxels");
    public static readonly Bitmap face_analyze = GetBitmap("face-analyze");
    public static readonly Bitmap face_compare = GetBitmap("face-compare");
    public static readonly Bitmap face_from_point = GetBitmap("face-from-point");
    public static readonly Bitmap face_index_parameter = GetBitmap("face-index-parameter");
    public static readonly Bitmap face_preview = GetBitmap("face-preview");
    public static readonly Bitmap face_id_parameter = GetBitmap("face-id-parameter");
    public static readonly Bitmap faces_from_slots = GetBitmap("faces-from-slots");
    public static readonly Bitmap faces_used = GetBitmap("faces-used");
    public static readonly Bitmap envelope_compare_changed = GetBitmap("envelope-compare-changed");
    public static readonly Bitmap envelope_occurrence_count = GetBitmap("envelope-occurrence-count");
    public static readonly Bitmap grid_add_boundary = GetBitmap("grid-add-boundary");
    public static readonly Bitmap group_faces_by_voxels = GetBitmap("group-faces-by-voxels");
    public static readonly Bitmap cell_deconstruct = GetBitmap("cell-deconstruct");
    public static readonly Bitmap cell_parameter = GetBitmap("cell-parameter");
    public static readonly Bitmap cells_are_boundary = GetBitmap("cells-are-boundary");
    public static readonly Bitmap grid_heterogeneous = GetBitmap("grid-heterogeneous");
    public static readonly Bitmap grid_homogeneous = GetBitmap("grid-homogeneous");
    public static readonly Bitmap grid_neighbors = GetBitmap("grid-neighbors");
    public static readonly Bitmap grid_slice_geometry = GetBitmap("grid-slice-geometry");
    public static readonly Bitmap grid_topology = GetBitmap("grid-topology");
    public static readonly Bitmap growth_solver = GetBitmap("growth-solver");
    public static readonly Bitmap match_connectors_by_voxels = GetBitmap("match-connectors-by-voxels");
    public static readonly Bitmap materialize = GetBitmap("materialize");
    public static readonly Bitmap module_faces = GetBitmap("module-faces");
    public static readonly Bitmap module_construct = GetBitmap("module-construct");
    public static readonly Bitmap module_cull_duplicates = GetBitmap("module-cull-duplicates");
    public static readonly Bitmap module_deconstruct = GetBitmap("module-deconstruct");
    public static readonly Bitmap module_name_parameter = GetBitmap("module-name-parameter");
    public static readonly Bitmap module_parameter = GetBitmap("module-parameter");
    public static readonly Bitmap module_rotations = GetBitmap("module-rotations");
    public static readonly Bitmap preview_connector = GetBitmap("preview-connector");
    public static readonly Bitmap rule_assemble = GetBitmap("rule-assemble");
    public static readonly Bitmap rule_construct_from_faces = GetBitmap("rule-construct-from-faces");
    public static readonly Bitmap rule_deconstruct = GetBitmap("rule-deconstruct");
    public static readonly Bitmap rule_from_curve = GetBitmap("rule-from-curve");
    public static readonly Bitmap rule_parameter = GetBitmap("rule-parameter");
    public static readonly Bitmap rule_preview = GetBitmap("rule-preview");
    public static readonly Bitmap rules_equal = GetBitmap("rules-equal");
    public static readonly Bitmap rule_from_points = GetBitmap("rule-from-points");
    public static readonly Bitmap rules_suggest_from_geometry = GetBitmap("rules-suggest-from-geometry");
    public static readonly Bitmap rules_suggest_from_voxels = GetBitmap("rules-suggest-from-voxels");
    public static readonly Bitmap sample_geometry = GetBitmap("sample-geometry");
    public static readonly Bitmap slot_construct = GetBitmap("slot-construct");
    public static readonly Bitmap slot_deconstruct = GetBitmap("slot-deconstruct");
    public static readonly Bitmap slot_find_pattern = GetBitmap("slot-find-pattern");
    public static readonly Bitmap slot_parameter = GetBitmap("slot-parameter");
    public static readonly Bitmap slot_to_module = GetBitmap("slot-to-module");
    public static readonly Bitmap solver = GetBitmap("solver");
    public static readonly Bitmap terminator_construct = GetBitmap("terminator-construct");
    public static readonly Bitmap terminator_from_point = GetBitmap("terminator-from-point");
    public static readonly Bitmap terminator_parameter = GetBitmap("terminator-parameter");

    /// <summary>
    /// The high-resolution set does not mirror the set above one for one: none of the *_parameter
    /// icons nor terminator_construct has a _hires field here, so code picking between the two
    /// sizes cannot assume a twin exists.
    /// </summary>
    public static readonly Bitmap assembly_construct_hires = GetHiresBitmap("assembly-construct");
    public static readonly Bitmap assembly_deconstruct_hires = GetHiresBitmap("assembly-deconstruct");
    public static readonly Bitmap assembly_dissolve_hires = GetHiresBitmap("assembly-dissolve");
    public static readonly Bitmap audit_hires = GetHiresBitmap("audit");
    public static readonly Bitmap connector_deconstruct_hires = GetHiresBitmap("connector-deconstruct");
    public static readonly Bitmap connector_from_face_hires = GetHiresBitmap("connector-from-face");
    public static readonly Bitmap connector_from_point_hires = GetHiresBitmap("connector-from-point");
    public static readonly Bitmap connector_pair_construct_hires = GetHiresBitmap("connector-pair-construct");
    public static readonly Bitmap connector_pair_deconstruct_hires = GetHiresBitmap("connector-pair-deconstruct");
    public static readonly Bitmap connectors_suggest_from_geometry_hires = GetHiresBitmap("connectors-suggest-from-geometry");
    public static readonly Bitmap connectors_suggest_from_voxels_hires = GetHiresBitmap("connectors-suggest-from-voxels");
    public static readonly Bitmap face_analyze_hires = GetHiresBitmap("face-analyze");
    public static readonly Bitmap face_compare_hires = GetHiresBitmap("face-compare");
    public static readonly Bitmap face_from_point_hires = GetHiresBitmap("face-from-point");
    public static readonly Bitmap face_preview_hires = GetHiresBitmap("face-preview");
    public static readonly Bitmap faces_from_slots_hires = GetHiresBitmap("faces-from-slots");
    public static readonly Bitmap faces_used_hires = GetHiresBitmap("faces-used");
    public static readonly Bitmap envelope_compare_changed_hires = GetHiresBitmap("envelope-compare-changed");
    public static readonly Bitmap envelope_occurrence_count_hires = GetHiresBitmap("envelope-occurrence-count");
    public static readonly Bitmap grid_add_boundary_hires = GetHiresBitmap("grid-add-boundary");
    public static readonly Bitmap group_faces_by_voxels_hires = GetHiresBitmap("group-faces-by-voxels");
    public static readonly Bitmap cell_deconstruct_hires = GetHiresBitmap("cell-deconstruct");
    public static readonly Bitmap cells_are_boundary_hires = GetHiresBitmap("cells-are-boundary");
    public static readonly Bitmap grid_heterogeneous_hires = GetHiresBitmap("grid-heterogeneous");
    public static readonly Bitmap grid_homogeneous_hires = GetHiresBitmap("grid-homogeneous");
    public static readonly Bitmap grid_neighbors_hires = GetHiresBitmap("grid-neighbors");
    public static readonly Bitmap grid_slice_geometry_hires = GetHiresBitmap("grid-slice-geometry");
    public static readonly Bitmap grid_topology_hires = GetHiresBitmap("grid-topology");
    public static readonly Bitmap growth_solver_hires = GetHiresBitmap("growth-solver");
    public static readonly Bitmap match_connectors_by_voxels_hires = GetHiresBitmap("match-connectors-by-voxels");
    public static readonly Bitmap materialize_hires = GetHiresBitmap("materialize");
    public static readonly Bitmap module_faces_hires = GetHiresBitmap("module-faces");
    public static readonly Bitmap module_construct_hires = GetHiresBitmap("module-construct");
    public static readonly Bitmap module_cull_duplicates_hires = GetHiresBitmap("module-cull-duplicates");
    public static readonly Bitmap module_deconstruct_hires = GetHiresBitmap("module-deconstruct");
    public static readonly Bitmap module_rotations_hires = GetHiresBitmap("module-rotations");
    public static readonly Bitmap preview_connector_hires = GetHiresBitmap("preview-connector");
    public static readonly Bitmap rule_assemble_hires = GetHiresBitmap("rule-assemble");
    public static readonly Bitmap rule_construct_from_faces_hires = GetHiresBitmap("rule-construct-from-faces");
    public static readonly Bitmap rule_deconstruct_hires = GetHiresBitmap("rule-deconstruct");
    public static readonly Bitmap rule_from_curve_hires = GetHiresBitmap("rule-from-curve");
    public static readonly Bitmap rule_preview_hires = GetHiresBitmap("rule-preview");
    public static readonly Bitmap rules_equal_hires = GetHiresBitmap("rules-equal");
    public static readonly Bitmap rule_from_points_hires = GetHiresBitmap("rule-from-points");
    public static readonly Bitmap rules_suggest_from_geometry_hires = GetHiresBitmap("rules-suggest-from-geometry");
    public static readonly Bitmap rules_suggest_from_voxels_hires = GetHiresBitmap("rules-suggest-from-voxels");
    public static readonly Bitmap sample_geometry_hires = GetHiresBitmap("sample-geometry");
    public static readonly Bitmap slot_construct_hires = GetHiresBitmap("slot-construct");
    public static readonly Bitmap slot_deconstruct_hires = GetHiresBitmap("slot-deconstruct");
    public static readonly Bitmap slot_find_pattern_hires = GetHiresBitmap("slot-find-pattern");
    public static readonly Bitmap slot_to_module_hires = GetHiresBitmap("slot-to-module");
    public static readonly Bitmap solver_hires = GetHiresBitmap("solver");
    /// <summary>
    /// Read from the resource named "terminator-easter-egg-hires"; it is the only icon here with no
    /// standard-resolution field.
    /// </summary>
    public static readonly Bitmap terminator_easter_egg_hires = GetHiresBitmap("terminator-easter-egg");
    public static readonly Bitmap terminator_from_point_hires = GetHiresBitmap("terminator-from-point");
}
}
