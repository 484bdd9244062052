#!/usr/bin/env bash
# Runs 004's download of one branch into a SQLite file.
#   scripts/branch-download-example.sh BRANCH_NO FILE.db     e.g. scripts/branch-download-example.sh 0001 /tmp/0001.db
# Settings (ConnectionString, Version) are those of the monitor service: EVMETOR.eShop.Monitor/App.config.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
[ $# -eq 2 ] || { echo "usage: $0 BRANCH_NO FILE.db"; exit 2; }
LIB="$ROOT/EVMETOR.Common.ComFun/bin/Debug/net48"
dotnet build -nologo -v q "$ROOT/EVMETOR.Common.ComFun/EVMETOR.Common.ComFun.csproj"
OUT="$(mktemp -d)"
trap 'rm -rf "$OUT"' EXIT
cp "$LIB"/*.dll "$OUT/"
cp "$ROOT/EVMETOR.eShop.Monitor/App.config" "$OUT/branch-download-example.exe.config"
mcs -nologo -out:"$OUT/branch-download-example.exe" -r:"$OUT/EVMETOR.Common.dll" -r:"$OUT/EVMETOR.Common.ComFun.dll" "$ROOT/scripts/branch-download-example.cs"
DB="$(realpath -m "$2")"
mono "$OUT/branch-download-example.exe" "$1" "$DB"
sqlite3 "$DB" "select name from sqlite_master where type='table' order by name" 2>/dev/null | tr '\n' ' ' && echo || true
