#!/usr/bin/env bash
# Makes the service's HTTPS certificate "VistaSoftCloudDrive" in the CurrentUser stores, where
# Program.ConfigureKestrel reads it off Windows (see make-cert.cs); does nothing when it is there.
set -euo pipefail
cd "$(dirname "$0")"
dotnet run make-cert.cs
