#!/usr/bin/env bash
# Installs python3-aiosmtpd and ffmpeg when missing, then starts what the API needs, all on
# 127.0.0.1: PostgreSQL (a cluster in a temp folder, run as the postgres user) on 5432, the SMTP
# server on 2525 writing into $RUN_DIR/maildir, and the stand-ins in stubs/. Sourced by start.sh
# and .ci/run.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
if ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || ! command -v ffmpeg >/dev/null; then
    apt-get update -qq
    apt-get install -y -qq python3-aiosmtpd ffmpeg >/dev/null
fi

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN_DIR="${RUN_DIR:-$(mktemp -d /tmp/brimedor.XXXXXX)}"
export RUN_DIR
PG_BIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)"
chmod 755 "$RUN_DIR"

if ! pg_isready -h 127.0.0.1 -p 5432 -q; then
    install -d -o postgres "$RUN_DIR/pg"
    su postgres -s /bin/sh -c "$PG_BIN/initdb -D $RUN_DIR/pg/data -U postgres --auth=trust >$RUN_DIR/pg/init.log"
    su postgres -s /bin/sh -c "$PG_BIN/pg_ctl -D $RUN_DIR/pg/data -o '-h 127.0.0.1 -p 5432 -k $RUN_DIR/pg' -l $RUN_DIR/pg/log -w start >/dev/null"
fi

# The Maildir handler makes cur/new/tmp only when the folder itself is missing.
mkdir -p "$RUN_DIR/maildir/cur" "$RUN_DIR/maildir/new" "$RUN_DIR/maildir/tmp"
if ! (echo > /dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RUN_DIR/maildir" >"$RUN_DIR/smtp.log" 2>&1 &
fi
if ! (echo > /dev/tcp/127.0.0.1/5101) 2>/dev/null; then
    /usr/bin/python3 "$ROOT/stubs/mpc/mpc_stub.py" 5101 >"$RUN_DIR/mpc.log" 2>&1 &
fi
if ! (echo > /dev/tcp/127.0.0.1/5102) 2>/dev/null; then
    /usr/bin/python3 "$ROOT/stubs/stripe/stripe_standin.py" 5102 >"$RUN_DIR/stripe.log" 2>&1 &
fi
