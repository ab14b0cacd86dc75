#!/usr/bin/env bash
# Builds the launcher to out/ and runs its jobs through the real RemoteLanded.exe under Mono.
cd "$(dirname "$0")/.." && dotnet build -o out -v q -nologo || exit 1
out=$PWD/out tmp=$(mktemp -d) passed=0 failed=0
result() {
    if [ $? -eq 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
launch() { (cd "$1" && shift && timeout 90 mono RemoteLanded.exe "$@"); }
page() { (printf 'GET / HTTP/1.0\r\n\r\n' >&3 && cat <&3) 3<>/dev/tcp/127.0.0.1/4173; } 2>/dev/null
servers() { ps -eo stat=,comm= | grep -v '^Z' | grep -c RemoteLanded-Se; }
trap 'launch "$out" --stop; rm -rf "$tmp"' EXIT

launch "$out" --background && page | grep -q '<h1>RemoteLanded</h1>'
result "--background starts the server, which serves its page"
launch "$out" --background && [ "$(servers)" = 1 ]
result "a second --background reuses the running server"
printf '#!/bin/sh\necho "$1" > "%s/opened"\n' "$tmp" > "$tmp/browser" && chmod +x "$tmp/browser"
BROWSER=$tmp/browser launch "$out" && sleep 1 && [ "$(cat "$tmp/opened")" = http://localhost:4173/ ]
result "a plain start opens the page in the browser"
launch "$out" --stop && ! page && [ "$(servers)" = 0 ]
result "--stop ends the server"

mkdir -p "$tmp/lone" "$tmp/mute/app" && cp "$out/RemoteLanded.exe" "$tmp/lone" && cp "$out/RemoteLanded.exe" "$tmp/mute"
output=$(launch "$tmp/lone" --background 2>&1); [ $? = 1 ] && [ -z "$output" ]
result "--background without the runtime exits 1 and prints nothing"
ln -s "$out/runtime" "$tmp/mute" && touch "$tmp/mute/app/server.js" && SECONDS=0 && ! launch "$tmp/mute" --background && [ $SECONDS -ge 20 ]
result "--background exits 1 when the server never listens"
(cd "$tmp/lone" && xvfb-run -a sh -c 'mono RemoteLanded.exe & for i in $(seq 30); do
    xwininfo -root -tree | grep -q "\"RemoteLanded\"" && kill $! && exit; sleep 1; done; kill $!; exit 1')
result "a failed plain start shows the error dialog"

echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
