#!/usr/bin/env bash
# Lets the service serve the dd-* elements stand-in: copies dd-elements.js into 008's wwwroot (the
# host page loads dd-elements.js), where the design system's script would be. The copy is git-ignored.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
rm -f "$here/../../Lordatec.CloudDrive.Agent.Service/wwwroot/dd-elements.js"
cp "$here/dd-elements.js" "$here/../../Lordatec.CloudDrive.Agent.Service/wwwroot/dd-elements.js"
