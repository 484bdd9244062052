#!/usr/bin/env python3
"""Regenerates the lists of files left out of a project's build (LeftOut/<module>.props).

A file is left out while it can't compile: the full compiler diagnostics (tools/diag, which also reports
method-body errors that csc hides behind declaration errors) are run over the project's files until no
file left in has an error; each left-out file is listed with the first error that kept it out.
LeftOut/Repeats.props (pieces that repeat a class) is written by hand and kept as it is.
usage: python3 tools/leftout.py PROJECT_FOLDER...   (in build order: POSUpdate.WebServicePosInfo EVMETOR.Common.ComFun EVMETOR.eShop.Monitor EVMETOR.eShop.Tools EVMETOR.ESHOP5.Application EVMETOR.ESHOP5.WebApi)
"""
import glob, json, os, re, subprocess, sys, collections, tempfile
from xml.sax.saxutils import escape

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
DIAG_DIR = os.path.join(ROOT, "tools", "diag")
DIAG = os.path.join(DIAG_DIR, "bin", "Release", "net10.0", "diag.dll")


def run(cmd, **kw):
    return subprocess.run(cmd, capture_output=True, text=True, **kw)


def references(csproj):
    out = run(["dotnet", "msbuild", csproj, "-nologo", "-p:BuildProjectReferences=false", "-t:ResolveReferences;FindReferenceAssembliesForReferences",
               "-getItem:ReferencePathWithRefAssemblies"]).stdout
    items = json.loads(out[out.index("{"):])["Items"]["ReferencePathWithRefAssemblies"]
    refs = sorted({i["FullPath"] for i in items})
    if not refs:
        sys.exit("no references resolved for " + csproj + ":\n" + out)
    return refs


def repeats(proj):
    p = os.path.join(proj, "LeftOut", "Repeats.props")
    if not os.path.exists(p):
        return set()
    return {os.path.normpath(os.path.join(proj, r.replace("\\", "/")))
            for r in re.findall(r'<Compile Remove="([^"]+)"', open(p, encoding="utf-8").read())}


def main():
    if not os.path.exists(DIAG):
        run(["dotnet", "build", DIAG_DIR, "-c", "Release", "-v", "q"], check=True)
    for proj in sys.argv[1:]:
        proj = os.path.join(ROOT, proj)
        csproj = glob.glob(os.path.join(proj, "*.csproj"))[0]
        for old in glob.glob(os.path.join(proj, "LeftOut", "*.props")):
            if not old.endswith("Repeats.props"):
                os.remove(old)
        run(["dotnet", "build", csproj, "-v", "q"])  # restores, and builds the projects it references
        refs = references(csproj)
        reffile = tempfile.mktemp(suffix="-refs.txt")
        open(reffile, "w").write("\n".join(refs) + "\n")
        skip = repeats(proj)
        base = os.path.join(proj, "src") if os.path.isdir(os.path.join(proj, "src")) else proj
        files = sorted(f for f in glob.glob(os.path.join(base, "**", "*.cs"), recursive=True)
                       if os.path.normpath(f) not in skip and "/obj/" not in f and "/bin/" not in f)
        out, reasons = set(), {}
        while True:
            listfile = tempfile.mktemp(suffix="-files.txt")
            open(listfile, "w").write("\n".join(f for f in files if f not in out) + "\n")
            res = run(["dotnet", DIAG, reffile, listfile])
            bad = collections.OrderedDict()
            for line in res.stdout.splitlines():
                m = re.match(r"(.*?)\(\d+,\d+\): error (CS\d+: .*)", line)
                if m and m.group(1) not in bad:
                    bad[m.group(1)] = m.group(2)
            print(f"{os.path.basename(proj)}: {len(files) - len(out)} files in, {len(bad)} with errors", file=sys.stderr)
            if not bad:
                break
            for f, why in bad.items():
                out.add(f)
                reasons[f] = why
        groups = collections.defaultdict(list)
        for f in sorted(out):
            rel = os.path.relpath(f, proj)
            parts = os.path.relpath(f, base).split(os.sep)
            groups[parts[0] if len(parts) > 1 else "Root"].append((rel, reasons[f]))
        os.makedirs(os.path.join(proj, "LeftOut"), exist_ok=True)
        for mod, items in groups.items():
            with open(os.path.join(proj, "LeftOut", mod + ".props"), "w", encoding="utf-8") as w:
                w.write("<Project>\n  <!-- Left out of the build while they can't compile (regenerate with tools/leftout.py). -->\n  <ItemGroup>\n")
                for rel, why in items:
                    w.write(f"    <!-- {escape(why.replace('--', '- -'))[:300]} -->\n    <Compile Remove=\"{rel}\" />\n")
                w.write("  </ItemGroup>\n</Project>\n")
        print(f"{os.path.basename(proj)}: {len(files) - len(out)} of {len(files)} files built, {len(out)} left out", file=sys.stderr)
        res = run(["dotnet", "build", csproj, "-v", "q", "-clp:NoSummary"])
        if res.returncode:
            sys.exit(res.stdout[-3000:])


if __name__ == "__main__":
    main()
