#!/bin/sh
# Stand-in for the analysis engine that the workflow service starts (profile setting
# analysis.engine): it records its arguments and the time in engine_run.txt in the batch
# folder, its first argument.
batch="$1"
{
    echo "arguments: $*"
    echo "time: $(date '+%Y-%m-%d %H:%M:%S')"
} > "$batch/engine_run.txt"
exit 0
