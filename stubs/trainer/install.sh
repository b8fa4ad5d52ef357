#!/usr/bin/env bash
# Stand-in for the outside trainer's install script: installs nothing but the marker check-installed.sh looks for.
# The marker lives in $BRIVORO_TRAINER_HOME, by default ${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer.
TRAINER_HOME="${BRIVORO_TRAINER_HOME:-${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer}"

echo "LLM::1::Creating the trainer folder $TRAINER_HOME"
if ! mkdir -p "$TRAINER_HOME"; then
    echo "LLMFAIL::1::Could not create the trainer folder"
    exit 1
fi

echo "LLM::2::Writing the install marker"
if ! date -u +%s > "$TRAINER_HOME/installed"; then
    echo "LLMFAIL::2::Could not write the install marker"
    exit 1
fi

echo "LLMSUCCESS::7::Trainer installed"
exit 0
