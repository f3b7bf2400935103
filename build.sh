#!/usr/bin/env bash
# Builds both modules and the stand-ins, lays out the example site (site/), then runs the tests.
# Usage: bash build.sh            build and test
#        bash build.sh --no-tests build only
set -e
cd "$(dirname "$0")"
dotnet build CustomerPortal.slnx
bash example/layout.sh
if [ "$1" != "--no-tests" ] && [ -d tests ]; then
    dotnet test tests --logger "console;verbosity=normal"
fi
