#!/usr/bin/env bash
# Builds the stand-ins of stubs/ into the folder given, a test project's output folder, under the
# names that the library's DllImports look for there (see the README).
set -euo pipefail
out="$1"
here="$(cd "$(dirname "$0")" && pwd)"
gcc -shared -fPIC -O2 -o "$out/"'C:\Windows\System32\SKFAPI20044.dll.so' "$here/skf/skf.c" -lcrypto
cp "$out/"'C:\Windows\System32\SKFAPI20044.dll.so' "$out/"'C:\Windows\System32\mtoken_gm3000.dll.so'
gcc -shared -fPIC -O2 -o "$out/libwininet.so" "$here/wininet/wininet.c"
