#!/usr/bin/env bash
# Stand-in for a VistaSoft installation (the imaging program whose data the service backs up):
# lays out its install folder and data folder the way the service reads them:
#   <root>/Program/Version.txt, DeploymentConfig.json   (VistaSoft:InstallPath = <root>/Program)
#   <root>/ProgramData                                  (VistaSoft:DataPath)
#   <root>/Data/.dbident, Backup/backup_<n>.dbu, Images/<institution>/<patient>/...
#   <root>/Data/Server/ImageManagement/Institutions.json, Site/EncryptionStatus.json (a plain JSON
#   string off Windows), QualityControl/Images/<id>/<id>.jpg, QualityControl/PlateChecks;
#   encryption is Disabled, so there is no Framework/Encryption.key (one without a certificate
#   counts as corrupt)
# VistaSoft deletes an image by writing "<name>.deleted" (the file's MD5, 16 bytes) beside it and
# removing the file: the service then deletes it at the cloud.
# Variants for the setup checks: --too-old (version below 4.0.11), --no-data (the data folder named
# in DeploymentConfig.json is missing), --encryption-defect (encryption active, key file corrupt).
set -euo pipefail
root=/tmp/lordatec-stubs/vistasoft version=5.0.2 data=1 encryption=ok patients=2
while [ $# -gt 0 ]; do
  case $1 in
    --root) root=$2; shift ;;
    --version) version=$2; shift ;;
    --too-old) version=4.0.5 ;;
    --no-data) data=0 ;;
    --encryption-defect) encryption=defect ;;
    --patients) patients=$2; shift ;;
    *) echo "usage: $0 [--root DIR] [--version X.Y.Z | --too-old] [--no-data] [--encryption-defect] [--patients N]" >&2; exit 2 ;;
  esac
  shift
done
uuid() { cat /proc/sys/kernel/random/uuid; }
install=$root/Program data_root=$root/Data server=$root/Data/Server
rm -rf "$root"
mkdir -p "$install" "$root/ProgramData"
printf '%s' "$version" > "$install/Version.txt"
cat > "$install/DeploymentConfig.json" <<JSON
{
  "Configuration": {},
  "Applications": [
    { "ComponentType": "Imaging.ServerService", "Configuration": { "DataPath": "$server" } },
    { "ComponentType": "Imaging.Client", "Configuration": { "DataPath": "" } }
  ]
}
JSON
if [ "$data" = 1 ]; then
  mkdir -p "$server/ImageManagement" "$server/Framework" "$server/Site" "$server/QualityControl/Images" \
           "$server/QualityControl/PlateChecks" "$data_root/Backup"
  uuid | tr -d '-' | tr -d '\n' > "$data_root/.dbident"
  institution=$(uuid) images=$data_root/Images/$(uuid | tr -d '-')
  mkdir -p "$images"
  cat > "$server/ImageManagement/Institutions.json" <<JSON
{ "Institutions": [ { "Institution": { "Uid": "$institution", "Name": "Test practice", "Address": "1 Test Street" },
  "ImagesPath": "$images", "DatabasePath": "$data_root/Database", "DbswinXrayPath": null, "DbswinVideoPath": null } ] }
JSON
  for _ in $(seq "$patients"); do
    patient=$images/$(uuid) study=$(uuid)
    mkdir -p "$patient"
    printf '{ "Uid": "%s", "Name": "Test patient" }' "$(basename "$patient")" > "$patient/Patient.json"
    printf '{ "Uid": "%s" }' "$study" > "$patient/Study_$study.json"
    head -c 300000 /dev/urandom > "$patient/$(uuid).jpg"
    head -c 1200000 /dev/urandom > "$patient/$(uuid).dcm"
  done
  mkdir "$server/QualityControl/Images/${qc:=$(uuid)}"
  head -c 50000 /dev/urandom > "$server/QualityControl/Images/$qc/$(uuid).jpg"
  head -c 80000 /dev/urandom > "$data_root/Backup/backup_1.dbu"
  if [ "$encryption" = ok ]; then
    echo '"Disabled"' > "$server/Site/EncryptionStatus.json"
  else
    # A key file that names an active certificate it doesn't hold (a file that isn't JSON at all
    # makes VistaSoftInstallation.HasActiveEncryptionKey throw instead).
    echo '{ "ActiveThumbprint": "00", "ActiveHash": "corrupt", "Certificates": {}, "DbKeys": {} }' > "$server/Framework/Encryption.key"
    echo '"Active"' > "$server/Site/EncryptionStatus.json"
  fi
fi
echo "VistaSoft:InstallPath = $install"
echo "VistaSoft:DataPath = $root/ProgramData"
