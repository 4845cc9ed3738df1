#!/usr/bin/env bash
# Stand-in installer for the authoring tool (not the real one): builds stubs/AdvinstTool, lays out <root> as the
# product expects (<root>bin/x86/AdvancedInstaller.com and advinst.exe, the same program under both names) and,
# unless --no-register is given, points the product at it: the current user's registry value
# SOFTWARE\Selbedex\Advanced Installer\Extension for VS\InstallRoot = <root>/ (Mono keeps it under ~/.mono/registry).
# Usage: stubs/AdvinstTool/install.sh <root> [--no-register]     (run the product with MONO_IOMAP=all under Mono)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="${1:?usage: install.sh <root> [--no-register]}"
mkdir -p "$root/bin/x86"
root="$(cd "$root" && pwd)"
build="$(mktemp -d)"
trap 'rm -rf "$build"' EXIT
dotnet build "$here/AdvinstTool.csproj" -c Release --artifacts-path "$build" >/dev/null
cp "$build/bin/AdvinstTool/release/AdvinstTool.exe" "$root/bin/x86/AdvancedInstaller.com"
cp "$build/bin/AdvinstTool/release/AdvinstTool.exe" "$root/bin/x86/advinst.exe"
if [ "${2:-}" != "--no-register" ]; then
  mono "$root/bin/x86/AdvancedInstaller.com" /RegisterStandIn
fi
echo "installed in $root/"
