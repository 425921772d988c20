#!/usr/bin/env bash
# Builds the program once, runs it on graphs made here and checks the line printed and the exit code.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -v q --nologo || exit 1
T=$(mktemp -d)
Pass=0 Fail=0

# Check NAME CODE LINE ARGS...: the run exits with CODE and prints a line matching LINE exactly once.
Check() {
    Name=$1 Code=$2 Line=$3; shift 3
    Out=$(src/bin/Debug/net10.0/Program "$@"); Got=$?
    if [ $Got = $Code ] && [ "$(grep -cx -- "$Line" <<< "$Out")" = 1 ]; then
        Pass=$((Pass + 1))
    else
        Fail=$((Fail + 1)); echo "FAIL $Name (exit $Got):"; echo "$Out"
    fi
}

echo '[{"Type":"Unknown"}]' > $T/unknown.json
echo '[{"Type":' > $T/malformed.json
echo '[{"Type":"Print","Input":5}]' > $T/fails.json
Check example 0 "one two" stubs/example.json one two
Check no-file 255 "No graph file specified"
Check missing 255 "Graph file $T/none.json does not exist" $T/none.json
Check unknown-type 255 "Error reading graph from $T/unknown.json" $T/unknown.json
Check malformed 255 "Error loading Graph file $T/malformed.json - .*" $T/malformed.json
Check node-fails 0 "Error at Node Print - Index was outside the bounds of the array." $T/fails.json
rm -rf $T
echo "$Pass passed, $Fail failed"
[ $Fail = 0 ]
