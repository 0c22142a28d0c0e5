#!/usr/bin/env bash
# Installs python3-aiosmtpd and ffmpeg when missing, starts PostgreSQL, the SMTP server and the
# stand-ins (scripts/services.sh), then the API on http://127.0.0.1:5000.
set -euo pipefail
cd "$(dirname "$0")"
source scripts/services.sh
echo "mails land in $RUN_DIR/maildir"
cd src && exec dotnet run
