/*
 * Gives Grasshopper the plug-in's identity. Most fields are fixed text, but the version and the id
 * are read from assembly attributes each time they are requested. The version is the informational
 * version with any build suffix after "+" cut to seven characters. The id is taken from a
 * "PluginGuid" metadata entry when one is present, and a built-in value is used otherwise.
 */
using System;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel;


namespace Mivora
{
	public class MivoraInfo : GH_AssemblyInfo
	{
		public override string Name { get { return "Soltanix 3"; } }
		public override string Version
		{
			get
			{
				string iv = typeof(MivoraInfo).Assembly
					.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
				if (iv == null)
					throw new InvalidOperationException("Assembly is missing AssemblyInformationalVersionAttribute. "
						+ "Set <Version> in the csproj or pass /p:Version at build time.");
				int plus = iv.IndexOf('+');
				// For example, "3.1.0+1234567890" has ten characters after "+", so it becomes
				// "3.1.0+1234567". A version without "+", or with a suffix of seven characters or
				// fewer, is returned unchanged.
				if (plus >= 0 && iv.Length - plus - 1 > 7) iv = iv.Substring(0, plus + 1 + 7);  // keep "+" + 7 hash chars
				return iv;
			}
		}
		public override string Description { get { return "Constraint design plug-in based on Wave Function Collapse"; } }
		public override Bitmap Icon { get { return Properties.solver; } }
		public override string AuthorName { get { return "Alex Sample"; } }
		public override string AuthorContact { get { return "https://author.example"; } }

		public override Guid Id { get {
			// The first non-empty "PluginGuid" entry wins. A value that is not a valid GUID makes
			// the Guid constructor throw instead of falling back.
			foreach (AssemblyMetadataAttribute m in typeof(MivoraInfo).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
				if (m.Key == "PluginGuid" && !string.IsNullOrEmpty(m.Value)) return new Guid(m.Value);
			return new Guid("05B53ABB-CB33-4588-9B12-353885F30E1A");
		} }
	}
}
