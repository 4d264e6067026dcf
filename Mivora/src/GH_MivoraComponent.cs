/*
 * Base of every Soltanix 3 component. Before a component computes, it passes
 * RegistrationState.CheckGate: a component the gate blocks clears its outputs, shows the gate's
 * errors and does not solve. The context menu carries the items those errors name (License
 * Agreement, Log in to Soltanix) and links to the manual page of the component and to the
 * workflows. Components that ask for the product header (the solvers) get it drawn by
 * MivoraComponentAttributes and show a remark when a newer version is available. The two index
 * arrays name the input and output parameters after which the attributes start a new parameter
 * group.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Mivora
{
    public abstract class GH_MivoraComponent : GH_Component
    {
        private readonly string _helpAnchor;

        /// <param name="icon">The high-resolution icon; the 24x24 icon comes from the Icon override.</param>
        /// <param name="helpAnchor">Anchor of the component's page in the manual, e.g. "comp-solver".</param>
        /// <param name="showProductHeader">True to draw the product header above the component.</param>
        /// <param name="inputParamIdsExposedLevel">Indices of the inputs that end a parameter group.</param>
        /// <param name="outputParamIdsExposedLevel">Indices of the outputs that end a parameter group.</param>
        protected GH_MivoraComponent(string name, string nickname, string description, string category, string subCategory,
            Bitmap icon, string helpAnchor, bool showProductHeader = false,
            int[] inputParamIdsExposedLevel = null, int[] outputParamIdsExposedLevel = null)
            : base(name, nickname, description, category, subCategory)
        {
            HiresIcon = icon;
            _helpAnchor = helpAnchor;
            ShowProductHeader = showProductHeader;
            InputParamIdsExposedLevel = inputParamIdsExposedLevel ?? new int[0];
            OutputParamIdsExposedLevel = outputParamIdsExposedLevel ?? new int[0];
        }

        internal Bitmap HiresIcon { get; }

        internal bool ShowProductHeader { get; }

        internal int[] InputParamIdsExposedLevel { get; }

        internal int[] OutputParamIdsExposedLevel { get; }

        public override void CreateAttributes()
        {
            m_attributes = new MivoraComponentAttributes(this);
        }

        /// <summary>
        /// A component that the gate blocks has had its outputs cleared and its errors posted by
        /// CheckGate, and skips the solve.
        /// </summary>
        public override void ComputeData()
        {
            if (RegistrationState.CheckGate(this)) return;
            base.ComputeData();
            if (ShowProductHeader) UpdateChecker.AddRemarkIfAvailable(this);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Manual", OnManualClick);
            GH_DocumentObject.Menu_AppendItem(menu, "Workflows", OnWorkflowsClick);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "License Agreement", OnLicenseAgreementClick);
            GH_DocumentObject.Menu_AppendItem(menu, "Log in to Soltanix", OnLogInClick);
        }

        private void OnManualClick(object sender, EventArgs e)
        {
            MivoraComponentAttributes.OpenUrl(DocumentationLinks.HelpUrl(Config.ManualUrl, _helpAnchor, SubCategory));
        }

        private void OnWorkflowsClick(object sender, EventArgs e)
        {
            MivoraComponentAttributes.OpenUrl(Config.WorkflowsUrl);
        }

        /// <summary>
        /// Shows the EULA. Accepting an agreement not yet accepted stores it and follows up as the
        /// startup dialog does (analytics, a fresh licence validation), then solves the whole
        /// document again, since every component asks the gate.
        /// </summary>
        private void OnLicenseAgreementClick(object sender, EventArgs e)
        {
            bool alreadyAccepted = LicenseStore.IsEulaAccepted();
            EulaDialog eula = new EulaDialog();
            if (!eula.ShowModal() || alreadyAccepted) return;
            LicenseStore.AcceptEula();
            Analytics.Track(new AnalyticsEvent { Event = "eula_accepted" });
            Analytics.Track(new AnalyticsEvent { Event = "session_start" });
            LicenseState.ValidateInBackground();
            OnPingDocument()?.NewSolution(true);
        }

        /// <summary>
        /// Shows the registration dialog; a verified registration solves the whole document again.
        /// </summary>
        private void OnLogInClick(object sender, EventArgs e)
        {
            RegistrationDialog reg = new RegistrationDialog();
            if (reg.ShowModal()) OnPingDocument()?.NewSolution(true);
        }
    }
}
