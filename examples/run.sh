#!/usr/bin/env bash
# Starts the example: installs the tool stand-in (registered for the current user), builds the example, runs it under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/AdvinstTool/install.sh "${TMPDIR:-/tmp}/advinst-tool" >/dev/null
dotnet build examples/AdvInstVSIntegration.Example -o "${TMPDIR:-/tmp}/advinst-example-bin" >/dev/null
MONO_IOMAP=all mono "${TMPDIR:-/tmp}/advinst-example-bin/AdvInstVSIntegration.Example.exe"
