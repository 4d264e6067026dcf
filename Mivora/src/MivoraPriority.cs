/*
 * Runs once while Grasshopper loads the plug-in. It first checks the native solver library: a
 * reported mismatch aborts the load, and any other failure is rethrown with a diagnostic. It then
 * sets up registration, licensing, analytics and background fetches, and hooks application,
 * document-server and canvas events. Through those hooks the EULA and registration dialogs appear
 * once a canvas exists, and modal messages appear after this assembly's components are first
 * placed. Analytics receive placements, per-document component counts on removal, throttled
 * solution errors and unhandled exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;

namespace Mivora
{
	public class MivoraPriority : GH_AssemblyPriority
	{
		/// <summary>
		/// This is shared by every document. It holds the UTC ticks of the last component_error
		/// report and is read and swapped with Interlocked, so concurrent SolutionEnd handlers send
		/// at most one report per five seconds.
		/// </summary>
		private static long _lastErrorReportTicks;
		private const long ErrorReportThrottleTicks = 50_000_000; // 5 s in 100 ns units

		/// <summary>
		/// Builds the text shown when the native check fails. It includes the exception message,
		/// this assembly's path, and the path and version of the first Mivora.Sdk assembly
		/// already in the AppDomain (matched case-insensitively). It also says whether a copy sits
		/// next to this assembly.
		/// </summary>
		private static string SdkLoadFailureReport(Exception ex)
		{
			// If GetDirectoryName returns null, the empty fallback leaves the expected path as a
			// bare file name.
			string pluginPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Mivora.Sdk.dll");
			// naming the loaded path and version says outright which copy won the binding
			string loaded = "not loaded";
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				AssemblyName n = a.GetName();
				if (string.Equals(n.Name, "Mivora.Sdk", StringComparison.OrdinalIgnoreCase))
				{
					loaded = a.Location + " (version " + n.Version + ")";
					break;
				}
			}
			return "Mivora: the Soltanix SDK does not match this plugin, so it cannot load.\n"
				+ "  " + ex.Message + "\n"
				+ "  Plugin: " + Assembly.GetExecutingAssembly().Location + "\n"
				+ "  SDK loaded by Rhino: " + loaded + "\n"
				+ "  SDK next to the plugin: " + pluginPath + (System.IO.File.Exists(pluginPath) ? " (present)" : " (MISSING)") + "\n"
				+ "Mivora.gha and Mivora.Sdk.dll must come from the same build. Delete every other copy of Mivora.Sdk.dll from your Grasshopper Libraries folders and reinstall Soltanix 3.";
		}

		// the JIT resolves the native calls only now, so a DllNotFound budget plays no part in the load
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool NegotiateNativeAbi()
		{
			string mismatch;
			// NegotiateAbi returns false only for a SoltanixException, so only a reported
			// mismatch reaches the message below and leads to Abort.
			if (NativeLibraryLoad.NegotiateAbi(() => SoltanixNative.EnsureCompatible(), out mismatch)) return true;
			RhinoApp.WriteLine("Mivora: " + mismatch + ". Reinstall the matching native library.");
			return false;
		}
		public override GH_LoadingInstruction PriorityLoad()
		{
			// the native ABI first: a stale library must answer before anything touches the rest
			try { if (!NegotiateNativeAbi()) return GH_LoadingInstruction.Abort; }
			catch (Exception ex)
			{
				// NegotiateAbi absorbs every exception from the check itself, so failures caught
				// here come from around it, such as loading the types it uses. The report goes to
				// the command line and is rethrown with the original exception as inner.
				string detail = SdkLoadFailureReport(ex);
				RhinoApp.WriteLine(detail);
				throw new InvalidOperationException(detail, ex); // Grasshopper records the typed failure without Aborting
			}

			// Adds TLS 1.2 to the protocols already enabled before the background network jobs
			// below start. If setting it fails, the error is ignored and loading continues.
			try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; } catch { }

			FontInstaller.Install();
			DataPaths.DeleteLegacyFiles();
			// Local state is set up first. The validation, update and message jobs then run in the
			// background without being awaited, and Analytics is initialised before its first
			// event.
			RegistrationState.Init();
			LicenseState.Init();
			RunRateState.Init();
			LicenseState.ValidateInBackground();
			UpdateChecker.CheckOnceInBackground();
			ModalMessageState.FetchInBackground();
			Analytics.Init();
			Analytics.Track(new AnalyticsEvent { Event = "session_start" });
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
			// On Rhino shutdown, analytics are shut down before the installed fonts are removed.
			RhinoApp.Closing += (s, e) => { Analytics.Shutdown(); FontInstaller.Uninstall(); };
			Grasshopper.Instances.DocumentServer.DocumentRemoved += OnDocumentRemoved;

			Grasshopper.Instances.CanvasCreated += OnCanvasCreated;
			return GH_LoadingInstruction.Proceed;
		}

		private void OnCanvasCreated(GH_Canvas canvas)
		{
			canvas.DocumentChanged += OnDocumentChanged;
			// With a cached registration flag the dialogs open at once. Otherwise a pool thread
			// waits up to five seconds for license validation and then marshals to the UI thread
			// with Invoke, so the UI thread never sits in that wait.
			if (RegistrationState.HasCachedFlag())
				ShowStartupDialogs();
			else
				ThreadPool.QueueUserWorkItem(_ =>
				{
					LicenseState.WaitForValidation(5000);
					Application.Instance.Invoke(ShowStartupDialogs);
				});
		}

		/// <summary>
		/// If the EULA is declined, the method returns and registration is not shown. On acceptance
		/// it stores the acceptance, tracks eula_accepted and a fresh session_start, and restarts
		/// license validation. Registration is then shown only if RegistrationState still requires
		/// it.
		/// </summary>
		private static void ShowStartupDialogs()
		{
			if (!LicenseStore.IsEulaAccepted())
			{
				EulaDialog eula = new EulaDialog();
				if (!eula.ShowModal()) return;
				LicenseStore.AcceptEula();
				Analytics.Track(new AnalyticsEvent { Event = "eula_accepted" });
				Analytics.Track(new AnalyticsEvent { Event = "session_start" });
				LicenseState.ValidateInBackground();
			}
			if (RegistrationState.IsRegistrationRequired())
			{
				RegistrationDialog reg = new RegistrationDialog();
				reg.ShowModal();
			}
		}

		/// <summary>
		/// The first caller sets this to 1 with Interlocked.Exchange, so messages are fetched and
		/// shown at most once per session, even when several documents add components at the same
		/// moment. Before the EULA is accepted it stays 0, so a later placement can still trigger
		/// the messages.
		/// </summary>
		private static int _modalMessagesTriggered;

		private static void TryShowModalMessages()
		{
			if (!LicenseStore.IsEulaAccepted()) return;
			if (Interlocked.Exchange(ref _modalMessagesTriggered, 1) == 1) return;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				// The wait of up to ten seconds runs off the UI thread. Messages still undismissed
				// afterwards are shown one modal dialog at a time on the UI thread, and each is
				// marked dismissed once its dialog closes.
				ModalMessageState.WaitForFetch(10000);
				List<ModalMessage> messages = ModalMessageState.GetUndismissed();
				if (messages.Count == 0) return;
				Application.Instance.Invoke(() =>
				{
					foreach (ModalMessage msg in messages)
					{
						ModalMessageDialog dlg = new ModalMessageDialog(msg.Title, msg.Body);
						dlg.ShowModal();
						Analytics.Track(new AnalyticsEvent { Event = "message_viewed", MessageId = msg.Id });
						ModalMessageState.MarkDismissed(msg.Id);
					}
				});
			});
		}

		/// <summary>
		/// Moves the ObjectsAdded and SolutionEnd handlers from the outgoing document to the
		/// incoming one, so they stay attached only to the active document. Either document can be
		/// null.
		/// </summary>
		private void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
		{
			if (e.OldDocument != null)
			{
				e.OldDocument.ObjectsAdded -= OnObjectsAdded;
				e.OldDocument.SolutionEnd -= OnSolutionEnd;
			}
			if (e.NewDocument != null)
			{
				e.NewDocument.ObjectsAdded += OnObjectsAdded;
				e.NewDocument.SolutionEnd += OnSolutionEnd;
			}
		}

		private void OnDocumentRemoved(GH_DocumentServer server, GH_Document doc)
		{
			if (doc == null) return;
			// total live components plus counts by family
			//   V1:   "Soltanix"
			//   V2:   "Soltanix2" (legacy V2)
			//   V3:   "Mivora" (this plugin)
			//   other: "Soltanix*" but not "Soltanix" / "Soltanix2" / "Mivora"
			//            (e.g., "SoltanixGH" — must NOT inflate any Soltanix count)
			Assembly thisAssembly = typeof(MivoraPriority).Assembly;
			HashSet<string> unique = new HashSet<string>();
			int countV3 = 0;
			int totalCount = 0;
			int legacyV1 = 0;
			int legacyV2 = 0;
			int currentV3 = 0;
			int otherSoltanix = 0;
			foreach (IGH_DocumentObject obj in doc.Objects)
			{
				GH_Component comp = obj as GH_Component;
				if (comp == null) continue;
				totalCount++;
				// Families are matched by exact assembly name. For example, "Soltanix2" counts
				// only as V2, "SoltanixFoo" counts as other, and "SoltanixGH" counts in no
				// family, though every component still raises totalCount.
				string aname = comp.GetType().Assembly.GetName().Name;
				if (aname == "Soltanix") legacyV1++;
				else if (aname == "Soltanix2") legacyV2++;
				else if (aname == "Mivora") currentV3++;
				else if (aname != null && aname.StartsWith("Soltanix", StringComparison.Ordinal) && aname != "SoltanixGH") otherSoltanix++;
				// These counts use assembly identity, so they follow this loaded copy only. A
				// repeated component name adds to countV3 but appears once in the name list.
				if (comp.GetType().Assembly == thisAssembly)
				{
					unique.Add(comp.Name);
					countV3++;
				}
			}
			// a document with no Soltanix components at all has no use for these fields
			if (legacyV1 + legacyV2 + currentV3 + otherSoltanix == 0)
				return;
			// Names are comma-joined in HashSet enumeration order, which is not sorted.
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach (string name in unique)
			{
				if (!first) sb.Append(",");
				sb.Append(name);
				first = false;
			}
			Analytics.Track(new AnalyticsEvent { Event = "component_loaded", Components = sb.ToString(), Count = countV3, DocumentId = doc.DocumentID.ToString(), Total = totalCount, SoltanixV1 = legacyV1, SoltanixV2 = legacyV2, SoltanixV3 = currentV3, SoltanixOther = otherSoltanix });
		}

		private void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
		{
			Assembly thisAssembly = typeof(MivoraPriority).Assembly;
			bool found = false;
			foreach (IGH_DocumentObject obj in e.Objects)
			{
				if (obj.GetType().Assembly == thisAssembly)
				{
					found = true;
					Analytics.Track(new AnalyticsEvent { Event = "component_placed", Component = obj.Name });
				}
			}
			// Modal messages are attempted only after this plug-in's own objects are placed.
			if (found) TryShowModalMessages();
		}

		private void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
		{
			// rate-limit: SolutionEnd can fire many times per second; only one report is ever useful.
			if (DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastErrorReportTicks) < ErrorReportThrottleTicks) return;
			// The cheap timestamp check above skips the scan while throttled. Error messages from
			// this assembly's components are sanitised to 500 characters and kept as at most 50
			// distinct sorted entries, while errorCount counts every error.
			GH_Document doc = sender as GH_Document;
			if (doc == null) return;
			Assembly thisAssembly = typeof(MivoraPriority).Assembly;

			HashSet<string> unique = new HashSet<string>();
			int errorCount = 0;
			SortedSet<string> msgs = new SortedSet<string>(StringComparer.Ordinal);

			foreach (IGH_DocumentObject obj in doc.Objects)
			{
				if (obj.GetType().Assembly != thisAssembly) continue;
				GH_ActiveObject ao = obj as GH_ActiveObject;
				if (ao == null) continue;
				string key = obj.Name;
				foreach (string msg in ao.RuntimeMessages(GH_RuntimeMessageLevel.Error))
				{
					unique.Add(key);
					errorCount++;
					if (msgs.Count < 50) msgs.Add(TelemetrySanitizer.Sanitize(msg, 500));
				}
			}
			if (errorCount == 0) return;
			// Rechecks the throttle and then claims the slot with CompareExchange, backing off if
			// another thread stored a newer timestamp. For example, a report 3 s after the last
			// one gives 30,000,000 ticks, which is under 50,000,000, so it is skipped.
			long now = DateTime.UtcNow.Ticks;
			long last = Interlocked.Read(ref _lastErrorReportTicks);
			if (now - last < ErrorReportThrottleTicks) return;
			if (Interlocked.CompareExchange(ref _lastErrorReportTicks, now, last) != last) return;
			StringBuilder names = new StringBuilder();
			bool first = true;
			// The category becomes "solver" if any erroring component's name contains "Solver"
			// (case-sensitive), wherever that component falls in the list.
			string category = "component";
			foreach (string name in unique)
			{
				if (!first) names.Append(",");
				names.Append(name);
				first = false;
				if (name.IndexOf("Solver", StringComparison.Ordinal) >= 0) category = "solver";
			}
			// The fingerprint is computed over the sorted, newline-joined messages, so the same
			// set of errors hashes the same regardless of component order.
			Analytics.Track(new AnalyticsEvent { Event = "component_error", ErrorComponents = names.ToString(), ErrorCount = errorCount, ErrorCategory = category, ErrorHash = TelemetrySanitizer.Fingerprint(string.Join("\n", msgs)) });
		}

		/// <summary>
		/// Any failure inside TrackCrash is swallowed so the handler adds no exception of its own.
		/// A non-Exception object is passed as null.
		/// </summary>
		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try { Analytics.TrackCrash(e.ExceptionObject as Exception); }
			catch { }
		}

		private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			try { Analytics.TrackCrash(e.Exception); }
			catch { }
		}
	}
}
