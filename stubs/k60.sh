#!/usr/bin/env bash
# Stand-in for the K60 board, not the board itself: a virtual serial port at $1 that sends back
# every byte it receives, like a loopback plug (Debian's package socat).
exec socat pty,link="$1",rawer PIPE
