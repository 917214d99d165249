#!/bin/sh
# Stand-in for the desktop programs that BriroZa's services start (the real ones are Windows
# programs and are not rebuilt here). It appends its arguments, and the content of the file named
# by its first argument when there is one, to viewer.log in the temp folder.
log="${TMPDIR:-/tmp}/viewer.log"
echo "$*" >> "$log"
if [ -f "$1" ]; then
    cat "$1" >> "$log"
    echo >> "$log"
fi
