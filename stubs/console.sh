#!/usr/bin/env bash
# Stand-in for the Swiss Timing console and its serial line.
# Usage: stubs/console.sh PORT [MESSAGES] [SECONDS]
# socat makes a pseudo-terminal pair: PORT, the end the program opens as its serial port,
# and PORT.console, the console's end. Once the program has opened PORT, each line of
# MESSAGES (one message text a line, default stubs/sample-race.txt) is written to the
# console's end framed SOH text EOT, SECONDS apart (default 1). The line stays open
# until the stand-in is stopped.
set -eu
port=$1
messages=${2:-$(dirname "$0")/sample-race.txt}
seconds=${3:-1}

# wait-slave: the console's end is made only when the program opens PORT
socat pty,link="$port",raw,echo=0,wait-slave pty,link="$port.console",raw,echo=0 &
trap 'kill $! 2>/dev/null' EXIT
while [ ! -e "$port.console" ]; do sleep 0.2; done

exec 3>"$port.console"
while IFS= read -r text || [ -n "$text" ]; do
  sleep "$seconds"
  printf '\001%s\004' "$text" >&3
done < "$messages"
wait
