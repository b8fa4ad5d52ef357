#!/usr/bin/env bash
# Stand-in for the outside trainer's check-installed script: succeeds only where install.sh left its marker.
# The marker lives in $BRIVORO_TRAINER_HOME, by default ${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer.
TRAINER_HOME="${BRIVORO_TRAINER_HOME:-${XDG_DATA_HOME:-$HOME/.local/share}/BrivoRoTrainer}"

echo "LLM::1::Looking for the trainer in $TRAINER_HOME"
if [ -f "$TRAINER_HOME/installed" ]; then
    echo "LLMSUCCESS::7::Trainer is installed"
    exit 0
fi
echo "LLMFAIL::1::Trainer is not installed"
exit 1
