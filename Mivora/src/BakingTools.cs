/*
 * Carries display settings from referenced Rhino objects into baked copies and picks unique block
 * names. CaptureGeometryAttributes is called once per geometry item and always appends exactly one
 * entry to each of its seven lists. This keeps the lists parallel and indexed by geometry
 * position. BuildGeometryAttributes later reads those lists back by the same index against the
 * target document. There it recreates layers and linetypes that are missing, and applies only the
 * values that were actually captured. The markers Color.Empty, null and -1 mean "inherit", so the
 * current layer's settings stay in effect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Mivora
{
    // Baking state capture and attribute construction. A referenced Rhino object carries
    // attributes a baked copy would otherwise lose: display color, material, print color,
    // layer, linetype and lineweight. These are captured for referenced geometry only, so
    // other geometry inherits from the current layer at bake time.
    internal static class BakingTools
    {
        // Snapshots the referenced Rhino object's attributes, falling back to the object's
        // layer where an attribute comes from the layer. When the goo does not reference a
        // Rhino object, empty colors, nulls and a lineweight of -1 are added instead. The
        // material keeps its bitmap and transparency textures.
        internal static void CaptureGeometryAttributes(
            IGH_GeometricGoo goo,
            RhinoDoc rhinoDoc,
            List<Color> colors,
            List<DisplayMaterial> materials,
            List<Color> printColors,
            List<string> layerNames,
            List<string> linetypeNames,
            List<double[]> linetypeSegments,
            List<double> lineweights)
        {
            if (goo.IsReferencedGeometry && rhinoDoc != null)
            {
                var rhinoObject = rhinoDoc.Objects.FindId(goo.ReferenceID);
                if (rhinoObject != null)
                {
                    var attrs = rhinoObject.Attributes;
                    // An out-of-range layer index leaves layer null. Every layer-based fallback
                    // below then uses a fixed default.
                    var layer = attrs.LayerIndex >= 0 && attrs.LayerIndex < rhinoDoc.Layers.Count
                        ? rhinoDoc.Layers[attrs.LayerIndex] : null;
                    // The color comes from the object only when its color source says so.
                    // Otherwise it comes from the layer, or is black when the layer is missing.
                    var color = attrs.ColorSource == ObjectColorSource.ColorFromObject ? attrs.ObjectColor
                        : layer != null ? layer.Color : Color.Black;
                    colors.Add(color);

                    var material = rhinoObject.GetMaterial(true);
                    // A default material is recorded as null, so the baked copy keeps whatever
                    // material the build step gives it.
                    if (material != null && !material.IsDefaultMaterial)
                    {
                        var displayMaterial = new DisplayMaterial(material);
                        var diffuseTex = material.GetTexture(TextureType.Bitmap);
                        // Textures are copied only when they name a file. An empty file name
                        // leaves the display material without that texture.
                        if (diffuseTex != null && !string.IsNullOrEmpty(diffuseTex.FileName))
                            displayMaterial.SetBitmapTexture(diffuseTex.FileName, true);
                        var opacityTex = material.GetTexture(TextureType.Transparency);
                        if (opacityTex != null && !string.IsNullOrEmpty(opacityTex.FileName))
                            displayMaterial.SetTransparencyTexture(opacityTex.FileName, true);
                        materials.Add(displayMaterial);
                    }
                    else
                    {
                        materials.Add(null);
                    }

                    var printColor = attrs.PlotColorSource == ObjectPlotColorSource.PlotColorFromObject ? attrs.PlotColor
                        : layer != null ? layer.PlotColor : Color.Black;
                    printColors.Add(printColor);
                    // A missing layer records an empty string here, not null. This differs from
                    // the non-referenced path.
                    layerNames.Add(layer != null ? layer.FullPath : "");

                    // If neither the object nor the layer supplies a linetype, the index is -1.
                    // The range check below then records nulls.
                    int liIdx = attrs.LinetypeSource == ObjectLinetypeSource.LinetypeFromObject ? attrs.LinetypeIndex
                        : layer != null ? layer.LinetypeIndex : -1;
                    if (liIdx >= 0 && liIdx < rhinoDoc.Linetypes.Count)
                    {
                        var lt = rhinoDoc.Linetypes[liIdx];
                        linetypeNames.Add(lt.Name);
                        var segs = new double[lt.SegmentCount];
                        for (int s = 0; s < lt.SegmentCount; s++)
                        {
                            lt.GetSegment(s, out double len, out bool draw);
                            // Each segment is stored as a signed length, with gaps negated. For
                            // example, a dash of 2 followed by a gap of 1 is stored as [2, -1].
                            // BuildGeometryAttributes decodes it by sign.
                            segs[s] = draw ? len : -len;
                        }
                        linetypeSegments.Add(segs);
                    }
                    else
                    {
                        linetypeNames.Add(null);
                        linetypeSegments.Add(null);
                    }

                    // The lineweight follows the same object-or-layer rule. -1.0 marks "no value",
                    // and the build step skips it.
                    double lw = attrs.PlotWeightSource == ObjectPlotWeightSource.PlotWeightFromObject ? attrs.PlotWeight
                        : layer != null ? layer.PlotWeight : -1.0;
                    lineweights.Add(lw);
                    return;
                }
            }
            // Geometry that is not referenced, or a reference whose object is gone, adds one
            // "inherit" marker per list. The list indices stay aligned with the geometry.
            colors.Add(Color.Empty);
            materials.Add(null);
            printColors.Add(Color.Empty);
            layerNames.Add(null);
            linetypeNames.Add(null);
            linetypeSegments.Add(null);
            lineweights.Add(-1.0);
        }

        // Builds one attribute set per geometry path, starting on the current layer. Layers
        // and linetypes that are named but missing from the document are added to it.
        internal static List<ObjectAttributes> BuildGeometryAttributes(
            RhinoDoc doc,
            ObjectAttributes baseAttrs,
            int geometryCount,
            IList<Color> colors,
            IList<Color> printColors,
            IList<string> layerNames,
            IList<string> linetypeNames,
            IList<double[]> linetypeSegments,
            IList<double> lineweights)
        {
            var geometryAttrs = new List<ObjectAttributes>(geometryCount);
            for (int i = 0; i < geometryCount; i++)
            {
                // Each entry starts from a duplicate of baseAttrs, so changes here never touch the
                // caller's base attributes.
                var attrs = baseAttrs.Duplicate();
                // The current layer is the default. A captured layer name below overrides it.
                attrs.LayerIndex = doc.Layers.CurrentLayerIndex;
                // The i < Count checks let the capture lists be shorter than geometryCount. Extra
                // geometry keeps the base values on the current layer.
                if (i < colors.Count && !colors[i].IsEmpty)
                {
                    attrs.ObjectColor = colors[i];
                    attrs.ColorSource = ObjectColorSource.ColorFromObject;
                }
                if (i < printColors.Count && !printColors[i].IsEmpty)
                {
                    attrs.PlotColor = printColors[i];
                    attrs.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }
                if (i < layerNames.Count && layerNames[i] != null)
                {
                    // The layer is looked up by full path and added with a black color when
                    // absent. If the add also fails and returns a negative index, the current
                    // layer stays.
                    int layerIdx = doc.Layers.FindByFullPath(layerNames[i], -1);
                    if (layerIdx < 0)
                        layerIdx = doc.Layers.Add(layerNames[i], Color.Black);
                    if (layerIdx >= 0)
                        attrs.LayerIndex = layerIdx;
                }
                if (i < linetypeNames.Count && linetypeNames[i] != null)
                {
                    int ltIdx = doc.Linetypes.Find(linetypeNames[i]);
                    // A missing linetype is rebuilt only when its segments were captured.
                    // Otherwise the lookup result, possibly negative, decides whether any linetype
                    // is set.
                    if (ltIdx < 0 && i < linetypeSegments.Count && linetypeSegments[i] != null)
                    {
                        var lt = new Rhino.DocObjects.Linetype { Name = linetypeNames[i] };
                        var segs = linetypeSegments[i];
                        for (int s = 0; s < segs.Length; s++)
                        {
                            double len = Math.Abs(segs[s]);
                            // A zero-length segment is read back as drawn.
                            bool draw = segs[s] >= 0; // a gap segment is negative length
                            lt.AppendSegment(len, draw);
                        }
                        ltIdx = doc.Linetypes.Add(lt);
                    }
                    if (ltIdx >= 0)
                    {
                        attrs.LinetypeIndex = ltIdx;
                        attrs.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                    }
                }
                // A negative weight means none was captured, and the base plot weight is kept.
                if (i < lineweights.Count && lineweights[i] >= 0)
                {
                    attrs.PlotWeight = lineweights[i];
                    attrs.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject;
                }
                geometryAttrs.Add(attrs);
            }
            return geometryAttrs;
        }

        // Next instance definition name of the form <baseName>_N. The counter continues past the
        // document's existing definitions instead of restarting at _1.
        internal static string NextUnusedBlockName(RhinoDoc doc, string baseName)
        {
            // The new number is one above the largest numeric suffix found, not the first free
            // one. For example, "Part_2", "Part_7" and "Part_x" give "Part_8", and the gap at 3 is
            // not reused.
            int maxN = 0;
            string prefix = baseName + "_";
            for (int i = 0; i < doc.InstanceDefinitions.Count; i++)
            {
                var name = doc.InstanceDefinitions[i].Name;
                if (name != null && name.StartsWith(prefix) &&
                    int.TryParse(name.Substring(prefix.Length), out int n) && n > maxN)
                    maxN = n;
            }
            return baseName + "_" + (maxN + 1);
        }
    }
}
