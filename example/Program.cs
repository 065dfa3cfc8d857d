// Plays AutoCAD's part for the cad2pdms plug-in: reads a drawing from standard input, makes it the
// active document with its entities picked in input order, and runs the command named by args[0].
using System.Globalization;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

const string output = "d:/cad2pdms.txt";
List<ObjectId> picked = [];
for (string text; (text = Console.ReadLine()) != null;)
{
    string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    Func<int, double> n = i => double.Parse(words[i + 1], CultureInfo.InvariantCulture);
    Entity entity = words.FirstOrDefault() switch
    {
        "LINE" => new Line(new Point3d(n(0), n(1), n(2)), new Point3d(n(3), n(4), n(5))),
        "ARC" => new Arc(new Point3d(n(0), n(1), n(2)), n(3), n(4) * Math.PI / 180, n(5) * Math.PI / 180),
        "PLINE" => new Polyline { Elevation = n(0) },
        _ => null
    };
    for (int i = 1; entity is Polyline polyline && i + 3 < words.Length; i += 3)
    {
        polyline.AddVertexAt(i / 3, new Point2d(n(i), n(i + 1)), n(i + 2), 0, 0);
    }
    if (entity != null)
    {
        picked.Add(entity.ObjectId);
    }
    else if (words.Length > 0)
    {
        Console.Error.WriteLine("Skipped: " + text);
    }
}

string name = args.FirstOrDefault() ?? "";
MethodInfo command = typeof(cad2pdms.CadExportor).Assembly.GetTypes().SelectMany(type => type.GetMethods())
    .FirstOrDefault(method => method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == name);
if (command == null)
{
    Console.WriteLine($"Unknown command \"{name}\".");
    return 1;
}
// The folder d: stands for the D: drive that the plug-in writes to.
Directory.CreateDirectory("d:");
File.Delete(output);
Document document = new Document();
document.Editor.SetImpliedSelection(picked.ToArray());
Application.DocumentManager.MdiActiveDocument = document;
command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
Console.Write(File.Exists(output) ? File.ReadAllText(output) : "Nothing was written.\n");
return 0;
