/*
 * Unpacks a Discrete Assembly into the pieces the user authored, rather than the expanded state
 * the solver works on. SolveInstance reads one assembly item and reports a failed read, a null
 * item or an invalid assembly as runtime messages. It then copies each authored collection, and
 * the two flags, straight onto twelve outputs. The output indices come from the constants below,
 * and they only line up because RegisterOutputParams adds the outputs in the same order the
 * constants number them.
 */
using System;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Mivora.Plugin;

namespace Mivora
{
    public class GH_AssemblyDeconstruct : GH_MivoraComponent
    {
        /// <summary>
        /// Grasshopper numbers inputs in the order they are registered, so this stays 0 while
        /// RegisterInputParams adds only the one input.
        /// </summary>
        const int InParam_Assembly = 0;

        /// <summary>
        /// These indices must follow the order of the AddParameter calls in RegisterOutputParams.
        /// If an output is moved there without renumbering, SetData writes to the wrong output; for
        /// example, swapping the Rules (6) and Disallowed Rules (7) registrations would send
        /// disallowed rules out under the Rules name.
        /// </summary>
        const int OutParam_Modules = 0;
        const int OutParam_Slots = 1;
        const int OutParam_Connectors = 2;
        const int OutParam_AllowedConnectorPairs = 3;
        const int OutParam_DisallowedConnectorPairs = 4;
        const int OutParam_ExclusiveConnectorPairs = 5;
        const int OutParam_Rules = 6;
        const int OutParam_DisallowedRules = 7;
        const int OutParam_ExclusiveRules = 8;
        const int OutParam_Indifference = 9;
        const int OutParam_Terminators = 10;
        const int OutParam_StrictBoundary = 11;

        /// <summary>
        /// Passes the display name, nickname, help text, tab "Soltanix 3", panel "Main" and the
        /// high-resolution icon to the shared base class, which also receives treadmillExempt and
        /// releasedParams.
        /// </summary>
        public GH_AssemblyDeconstruct()
          : base("Deconstruct Assembly", "DeconAssembly",
              "Deconstruct Assembly.\n\nExtract the authored inputs from a Discrete Assembly: modules, slots, connectors, connector pairs, rules, terminators, and the Indifference / Require Terminators flags. For the expanded solver-ready state use Dissolve Assembly instead.",
              "Soltanix 3", "Main", Properties.assembly_deconstruct_hires, "comp-deassembly",
              showProductHeader: false,
              outputParamIdsExposedLevel: new[] { 1, 5, 8, 9 })
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.assembly_deconstruct;
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// fixed; with a new value, existing files could no longer resolve this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("74A225B2-6777-43C0-8D55-420967B13B6A");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DiscreteAssemblyParameter(), "Assembly", "A",
                "Assembly.\n\nAny Discrete Assembly from Construct Assembly or the Solver.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new GH_ModuleParameter(), "Modules", "M",
                "Modules.\n\nAuthored modules as supplied on Construct Assembly. Rotation variants generated from Rotational Freedom are not included - use Dissolve Assembly to see them.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_SlotParameter(), "Slots", "S",
                "Slots.\n\nAuthored slots in their original order. After solving, each slot's Module Names are narrowed to surviving candidates. A rotation variant uses its source name when that name is listed, or its exact variant name when only that name is listed. Names and Weights keep their order within each slot's original Module Names list.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_ConnectorParameter(), "Connectors", "C",
                "Connectors.\n\nAuthored connectors as supplied on Construct Assembly.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Allowed Connector Pairs", "CP",
                "Allowed Connector Pairs.\n\nConnector pairs the user supplied as allowed.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Disallowed Connector Pairs", "DCP",
                "Disallowed Connector Pairs.\n\nConnector pairs the user supplied as disallowed.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_ConnectorPairParameter(), "Exclusive Connector Pairs", "ECP",
                "Exclusive Connector Pairs.\n\nConnector pairs the user supplied as exclusive.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_RuleParameter(), "Rules", "R",
                "Rules.\n\nExplicit rules the user supplied as allowed.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_RuleParameter(), "Disallowed Rules", "DR",
                "Disallowed Rules.\n\nExplicit rules the user supplied as disallowed.",
                GH_ParamAccess.list);
            pManager.AddParameter(new GH_RuleParameter(), "Exclusive Rules", "ER",
                "Exclusive Rules.\n\nExplicit rules the user supplied as exclusive.",
                GH_ParamAccess.list);
            // The two flags use plain boolean outputs with item access, because each is a single
            // value written with SetData rather than a list written with SetDataList.
            pManager.AddBooleanParameter("Indifference", "I",
                "Indifference.\n\nWhether indifference was enabled on Construct Assembly.",
                GH_ParamAccess.item);
            pManager.AddParameter(new GH_TerminatorParameter(), "Terminators", "T",
                "Terminators.\n\nAuthored terminators - boundary-facing face markers.",
                GH_ParamAccess.list);
            pManager.AddBooleanParameter("Require Terminators", "RT",
                "Require Terminators.\n\nWhether Require Terminators was enabled on Construct Assembly.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starts from a fresh instance so the ref argument holds a value before GetData
            // overwrites it with the incoming item.
            var assembly = new GH_DiscreteAssembly();

            // A false return means nothing could be read. This is only a Remark, and the method
            // returns before setting any output, so all outputs stay empty.
            if (!DA.GetData(InParam_Assembly, ref assembly))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Failed to collect Assembly.");
                return;
            }
            // Stops here, because every output line below dereferences assembly and would throw on
            // a null item.
            if (assembly == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Assembly is null.");
                return;
            }
            // Execution continues after this Error, so the outputs are still filled from whatever
            // the invalid assembly holds.
            if (!assembly.IsValid)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Assembly is invalid: " + assembly.IsValidWhyNot);

            // Authored lists are passed through unchanged, with no filtering of null or invalid
            // items, unlike the dissolve component, which cleans each list first.
            DA.SetDataList(OutParam_Modules, assembly.AuthoredModules);
            DA.SetDataList(OutParam_Slots, assembly.AuthoredSlots);
            DA.SetDataList(OutParam_Connectors, assembly.Connectors);
            DA.SetDataList(OutParam_AllowedConnectorPairs, assembly.AllowedConnectorPairs);
            DA.SetDataList(OutParam_DisallowedConnectorPairs, assembly.DisallowedConnectorPairs);
            DA.SetDataList(OutParam_ExclusiveConnectorPairs, assembly.ExclusiveConnectorPairs);
            // Reads AuthoredExplicitRules, not ExplicitRules, so rules generated from connectors
            // do not appear here; the dissolve component emits the expanded set.
            DA.SetDataList(OutParam_Rules, assembly.AuthoredExplicitRules);
            DA.SetDataList(OutParam_DisallowedRules, assembly.DisallowedRules);
            DA.SetDataList(OutParam_ExclusiveRules, assembly.ExclusiveRules);
            DA.SetData(OutParam_Indifference, assembly.IndifferenceEnabled);
            DA.SetDataList(OutParam_Terminators, assembly.Terminators);
            // StrictBoundary feeds output 11, which is registered under the name Require
            // Terminators.
            DA.SetData(OutParam_StrictBoundary, assembly.StrictBoundary);
        }
    }
}
