// GhRun: does Grasshopper's part for the Mivora plug-in and no more. It loads Mivora.gha from its
// own folder as Grasshopper does (assembly info, every GH_AssemblyPriority.PriorityLoad), raises
// CanvasCreated on the Gtk platform when a display is there, places the components of a definition
// file, solves, and prints each component's runtime messages and output trees.
//
//   mono GhRun.exe definition.json
//
// Definition: { "dialogs": { "<dialog title>": "<button to click>", or a list of buttons for the
//                            dialogs of that title in the order they open },
//               "components": [ { "id": "a", "component": "<name or nickname>",
//                                 "inputs": { "<input name or nickname>": <value, list of values, or
//                                             { "from": "<id>", "output": "<output name or nickname>" }, or a
//                                             list of such wires> },
//                                 "menu": "<context-menu item to click>", "bake": true } ] }
// Values: numbers, integers, text, booleans, {"point": [x,y,z]}, {"vector": [x,y,z]},
// {"plane": {"origin": [..], "x": [..], "y": [..]}}, {"box": {"min": [..], "max": [..]}},
// {"mesh": {"vertices": [[x,y,z], ..], "faces": [[a,b,c], ..]}}, {"polyline": [[x,y,z], ..]}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono GhRun.exe definition.json");
            return 2;
        }
        var definition = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(args[0]));
        var types = Load();
        if (types == null) return 1;
        // Grasshopper's window: the Eto platform and the canvas, whose creation opens the startup dialogs.
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            StartCanvas(definition.TryGetValue("dialogs", out var d) ? (Dictionary<string, object>)d : new Dictionary<string, object>());
        Run(definition, types);
        return 0;
    }

    // Loads the plug-in as Grasshopper does; null when it asks not to be loaded.
    internal static Type[] Load()
    {
        var gha = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mivora.gha"));
        var types = gha.GetTypes();
        foreach (var infoType in types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract))
        {
            var info = (GH_AssemblyInfo)Activator.CreateInstance(infoType);
            Console.WriteLine($"Loaded {info.Name} {info.Version}: {info.Description}");
        }
        foreach (var priorityType in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
        {
            var instruction = ((GH_AssemblyPriority)Activator.CreateInstance(priorityType)).PriorityLoad();
            Console.WriteLine($"PriorityLoad: {instruction}");
            if (instruction == GH_LoadingInstruction.Abort)
            {
                Console.WriteLine("The plug-in asked not to be loaded.");
                return null;
            }
        }
        return types;
    }

    // Places the definition's components in a new document, solves it, clicks the menu items it
    // names, prints every component, and bakes the ones it asks for.
    internal static void Run(Dictionary<string, object> definition, Type[] types)
    {
        var doc = new GH_Document();
        Instances.DocumentServer.AddDocument(doc);
        if (Instances.ActiveCanvas != null) Instances.ActiveCanvas.Document = doc;
        var componentTypes = types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        var placed = new List<(Dictionary<string, object> Entry, GH_Component Component)>();
        var byId = new Dictionary<string, GH_Component>();
        foreach (Dictionary<string, object> entry in (object[])definition["components"])
        {
            string name = (string)entry["component"];
            var component = componentTypes.Select(t => (GH_Component)Activator.CreateInstance(t))
                .FirstOrDefault(c => c.Name == name || c.NickName == name)
                ?? throw new ArgumentException("No component named " + name);
            doc.AddObject(component, false);
            placed.Add((entry, component));
            if (entry.TryGetValue("id", out var id)) byId[(string)id] = component;
        }
        foreach (var (entry, component) in placed)
        {
            if (!entry.TryGetValue("inputs", out var inputs)) continue;
            foreach (var input in (Dictionary<string, object>)inputs)
            {
                var param = Find(component.Params.Input, input.Key);
                var wires = (input.Value as object[] ?? new[] { input.Value }).OfType<Dictionary<string, object>>().Where(w => w.ContainsKey("from")).ToList();
                if (wires.Count > 0)
                    foreach (var wire in wires) param.AddSource(Find(byId[(string)wire["from"]].Params.Output, (string)wire["output"]));
                else
                    param.GetType().GetMethod("SetPersistentData").Invoke(param, new object[] {
                        (input.Value is object[] list ? list : new[] { input.Value }).Select(ToValue).ToArray() });
            }
        }

        doc.NewSolution(true);
        foreach (var (entry, component) in placed.Where(p => p.Entry.ContainsKey("menu")))
        {
            var menu = new ContextMenuStrip();
            component.AppendMenuItems(menu);
            var item = Items(menu.Items).FirstOrDefault(i => i.Text == (string)entry["menu"])
                ?? throw new ArgumentException($"No menu item '{entry["menu"]}' on {component.Name}");
            Console.WriteLine($"Menu: {component.Name} > {item.Text}");
            item.PerformClick();
            doc.NewSolution(false);
        }

        foreach (var (entry, component) in placed) Print(component);
        foreach (var (entry, component) in placed.Where(p => p.Entry.ContainsKey("bake")))
        {
            var ids = new List<Guid>();
            ((IGH_BakeAwareObject)component).BakeGeometry(RhinoDoc.ActiveDoc, ids);
            Console.WriteLine($"Baked from {component.Name}: {ids.Count} object(s)");
            foreach (var obj in RhinoDoc.ActiveDoc.Objects.Where(o => ids.Contains(o.Id)))
                Console.WriteLine($"  {obj.Id} {obj.Geometry?.GetType().Name ?? obj.GetType().Name}");
        }
    }


    // Starts Eto on Gtk, raises CanvasCreated and gives the plug-in's startup dialogs their time
    // (it waits up to five seconds for its licence check before it opens them). From then on, a
    // dialog whose title the definition names gets the named button clicked, also when a menu item
    // opens it later; any other waits for a person.
    internal static void StartCanvas(Dictionary<string, object> answers)
    {
        // Mono's WinForms (the context menus) would otherwise load GTK+ 2 for the desktop colours,
        // which cannot live in one process with Eto's GTK+ 3.
        Environment.SetEnvironmentVariable("DESKTOP_SESSION", "kde");
        var app = new Eto.Forms.Application(Eto.Platforms.Gtk);
        var answered = new HashSet<string>();
        var clicked = new HashSet<Gtk.Dialog>();
        var turns = new Dictionary<string, int>();
        string Button(string title) => answers[title] is object[] list
            ? (string)list[Math.Min(turns.TryGetValue(title, out int turn) ? turn : 0, list.Length - 1)] : (string)answers[title];
        var timer = new Eto.Forms.UITimer { Interval = 0.2 };
        timer.Elapsed += (s, e) =>
        {
            foreach (var dialog in app.Windows.Where(w => w.Visible && answers.ContainsKey(w.Title ?? "")).ToList())
            {
                var button = ((Eto.Forms.Container)dialog).Children.OfType<Eto.Forms.Button>()
                    .FirstOrDefault(b => b.Text == Button(dialog.Title));
                if (button == null) continue;
                Console.WriteLine($"Dialog '{dialog.Title}': {button.Text}");
                answered.Add(dialog.Title);
                turns[dialog.Title] = turns.TryGetValue(dialog.Title, out int turn) ? turn + 1 : 1;
                button.PerformClick();
            }
            // Eto's file dialogs are no Eto windows but Gtk's own: their buttons ("_Save") are Gtk's.
            // Gtk's file chooser lets a click pass while it is still busy, so it is clicked until it closes.
            foreach (var dialog in Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().Where(w => w.Visible && answers.ContainsKey(w.Title ?? "")).ToList())
            {
                var button = dialog.ActionArea.Children.OfType<Gtk.Button>().FirstOrDefault(b => b.Label?.Replace("_", "") == Button(dialog.Title));
                if (button == null) continue;
                if (clicked.Add(dialog)) Console.WriteLine($"Dialog '{dialog.Title}': {Button(dialog.Title)}");
                answered.Add(dialog.Title);
                button.Click();
            }
        };
        timer.Start();
        Instances.OnCanvasCreated(new GH_Canvas());
        var until = DateTime.Now.AddSeconds(6);
        while (DateTime.Now < until && answered.Count < answers.Count)
        {
            app.RunIteration();
            Thread.Sleep(20);
        }
    }

    private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
    {
        foreach (ToolStripItem item in items)
        {
            yield return item;
            if (item is ToolStripDropDownItem dropDown)
                foreach (var child in Items(dropDown.DropDownItems)) yield return child;
        }
    }

    private static IGH_Param Find(IEnumerable<IGH_Param> parameters, string name) =>
        parameters.FirstOrDefault(p => p.Name == name || p.NickName == name)
        ?? throw new ArgumentException("No parameter named " + name);

    private static Point3d P(object xyz)
    {
        var c = ((object[])xyz).Select(Convert.ToDouble).ToArray();
        return new Point3d(c[0], c[1], c[2]);
    }

    private static Vector3d V(object xyz) => P(xyz) - Point3d.Origin;

    private static object ToValue(object json)
    {
        if (json is decimal number) return (double)number;
        if (!(json is Dictionary<string, object> value)) return json;
        var kind = value.Keys.Single();
        var data = value[kind];
        switch (kind)
        {
            case "point": return P(data);
            case "vector": return V(data);
            case "plane":
                var plane = (Dictionary<string, object>)data;
                return new Plane(P(plane["origin"]), V(plane["x"]), V(plane["y"]));
            case "box":
                var box = (Dictionary<string, object>)data;
                Point3d min = P(box["min"]), max = P(box["max"]);
                return new Box(Plane.WorldXY, new Interval(min.X, max.X), new Interval(min.Y, max.Y), new Interval(min.Z, max.Z));
            case "mesh":
                var meshData = (Dictionary<string, object>)data;
                var mesh = new Mesh();
                foreach (var v in (object[])meshData["vertices"]) mesh.Vertices.Add(P(v));
                foreach (object[] f in (object[])meshData["faces"])
                {
                    var i = f.Select(Convert.ToInt32).ToArray();
                    mesh.Faces.AddFace(i[0], i[1], i[2], i[i.Length - 1]);
                }
                return mesh;
            case "polyline": return new PolylineCurve(((object[])data).Select(P));
            default: throw new ArgumentException("Unknown value kind " + kind);
        }
    }

    private static void Print(GH_Component component)
    {
        Console.WriteLine($"== {component.Name} ({component.NickName})");
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            foreach (var message in component.RuntimeMessages(level))
                Console.WriteLine($"  [{level}] {message}");
        foreach (var output in component.Params.Output)
        {
            Console.WriteLine($"  {output.Name}:");
            foreach (var path in output.VolatileData.Paths)
            {
                var branch = output.VolatileData.get_Branch(path);
                Console.WriteLine($"    {path} ({branch.Count})");
                foreach (var item in branch) Console.WriteLine($"      {item}");
            }
        }
    }
}
