#!/usr/bin/env python3
"""Recomputes src/Game.csproj's temporary <Compile Remove> list: builds all of src/, leaves out each file
with an error, and builds again until what is left compiles."""
import re, subprocess, sys, os
os.chdir(os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
PROJ = "src/Game.csproj"
ART = "/tmp/pending-build"

def write(files):
    s = open(PROJ).read()
    lst = ";".join(sorted(files)) or "__none__.cs"
    s = re.sub(r'<Compile Remove="[^"]*" />', '<Compile Remove="%s" />' % lst, s, count=1)
    open(PROJ, "w").write(s)

def build(full):
    args = ["dotnet", "build", PROJ, "--artifacts-path", ART, "-v", "q", "-nologo", "-clp:NoSummary"]
    if full: args.append("-p:FullBuild=true")
    r = subprocess.run(args, capture_output=True, text=True)
    return r.stdout + r.stderr

removed = set()
out = build(True)
while True:
    errs = set()
    for m in re.finditer(r"^(/\S+?\.cs)\(\d+,\d+\): error", out, re.M):
        path = os.path.relpath(m.group(1), "src")
        if path.startswith(".."):
            print("stub error:", m.group(0)); sys.exit(1)
        errs.add(path)
    if not errs and "error" not in out.split("Build succeeded")[0][-200:]:
        break
    if not errs:
        print(out[-3000:]); sys.exit(1)
    removed |= errs
    write(removed)
    print(len(removed), "left out", file=sys.stderr)
    out = build(False)
write(removed)
print("compiling:", len([f for f in subprocess.run(["git","ls-files","src/*.cs"],capture_output=True,text=True).stdout.split()]) - len(removed), "left out:", len(removed))
