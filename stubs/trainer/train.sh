#!/usr/bin/env bash
# Stand-in for the outside trainer's train script: ModelWriter trains small linear policies on the rewards they earn,
# on the initializer's level through the simulation core, and writes each as a checkpoint.
# Usage: train.sh <initializer.json> <game pid>. Until it is killed or the game's process is gone it writes, every
# $BRIVORO_TRAINER_CHECKPOINT_SECONDS (default 10) seconds, one checkpoint per agent into the initializer's folder.
# ModelWriter is built on first use into $BRIVORO_TRAINER_HOME, by default ${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer.
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
TRAINER_HOME="${BRIVORO_TRAINER_HOME:-${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer}"
WRITER_DIR="$TRAINER_HOME/ModelWriter"

mkdir -p "$WRITER_DIR"
# Sessions on several clouds may start at once: one builds, the others wait for it.
(
    flock 9
    if [ ! -f "$WRITER_DIR/ModelWriter.dll" ] || [ -n "$(find "$HERE/ModelWriter" "$HERE/../../001_BrivoRoAnimo/src" -name '*.cs' -newer "$WRITER_DIR/ModelWriter.dll" | head -1)" ]; then
        dotnet build "$HERE/ModelWriter/ModelWriter.csproj" -c Release -o "$WRITER_DIR" --nologo -v q >&2
    fi
) 9>"$WRITER_DIR/.build-lock"

exec dotnet "$WRITER_DIR/ModelWriter.dll" "$1" "$2" "${BRIVORO_TRAINER_CHECKPOINT_SECONDS:-10}"
