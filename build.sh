#!/bin/sh
# Builds everything (native stand-ins, the solution) and runs the tests.
set -e
cd "$(dirname "$0")"
cmake -S stubs/native -B build/native -DCMAKE_BUILD_TYPE=Release
cmake --build build/native -j 2
dotnet build MusicStudio.sln
dotnet test tests/Tests.csproj --no-build
