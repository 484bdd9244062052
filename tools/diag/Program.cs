// Full-diagnostics compile (declaration AND method-body errors) of a union of C# folders.
// usage: diag <refs.txt> <dir-or-file>... [-x substring-to-exclude]...
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
var refsFile = args[0];
var inputs = new List<string>(); var excl = new List<string>();
for (int i = 1; i < args.Length; i++) { if (args[i] == "-x") excl.Add(args[++i]); else inputs.Add(args[i]); }
var files = new List<string>();
foreach (var p in inputs) {
  if (Directory.Exists(p)) files.AddRange(Directory.EnumerateFiles(p, "*.cs", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")));
  else if (File.Exists(p)) { if (p.EndsWith(".txt")) files.AddRange(File.ReadAllLines(p).Where(l => l.Trim() != "")); else files.Add(p); }
}
files = files.Where(f => !excl.Any(x => f.Contains(x))).Distinct().ToList();
var opts = new CSharpParseOptions(LanguageVersion.Latest);
var trees = files.AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), opts, Path.GetFullPath(f))).ToList();
var refs = File.ReadAllLines(refsFile).Where(l => l.Trim() != "").Distinct().Select(r => MetadataReference.CreateFromFile(r.Trim())).ToList();
var comp = CSharpCompilation.Create("diag", trees, refs, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, concurrentBuild: true, allowUnsafe: true));
var diags = comp.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error);
foreach (var d in diags) {
  var ls = d.Location.GetLineSpan();
  Console.WriteLine($"{ls.Path}({ls.StartLinePosition.Line + 1},{ls.StartLinePosition.Character + 1}): error {d.Id}: {d.GetMessage()}");
}
Console.Error.WriteLine($"{files.Count} files, {diags.Count()} errors");
