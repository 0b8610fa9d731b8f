#!/usr/bin/env bash
# Lets the service serve the dd-* elements stand-in: links dd-elements.js into 008's wwwroot (the
# host page loads dd-elements.js), where the design system's script would be. The link is git-ignored.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
ln -sfn ../../stubs/dd-elements/dd-elements.js "$here/../../008_LordatecCloudDriveAgentService/wwwroot/dd-elements.js"
