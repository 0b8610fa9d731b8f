#!/usr/bin/env bash
# Starts the stand-ins on loopback and prints their URLs and the service settings that point at them:
#   SignIn (ID provider), CloudServer (Cloud Drive web API + version API), BackupStorage (restic
#   repositories behind the custom backups' SAS URIs), VistaSoft (layout + restore responder).
# Ports and folders: stubs.env (or the environment).  Usage: start.sh [--fresh] | stop
#   --fresh  drops the stand-ins' state (accounts, uploads, repositories, VistaSoft layout) first.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/stubs.env"
pids=$STUBS_DATA/pids logs=$STUBS_DATA/logs

stop() {
  for f in "$pids"/*.pid; do
    [ -e "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop
[ "${1:-}" = --fresh ] && rm -rf "$STUBS_DATA"
mkdir -p "$pids" "$logs"
bash "$here/make-cert.sh" >"$logs/make-cert.log"      # the service's HTTPS certificate (CurrentUser stores), idempotent
bash "$here/dd-elements/copy.sh"                      # the dd-* elements stand-in into 008/wwwroot/dd-elements.js (git-ignored)

bash "$here/../.ci/install-restic"
for p in SignIn CloudServer BackupStorage; do
  dotnet build "$here/$p/$p.csproj" --artifacts-path "$STUBS_DATA/artifacts" -v q -nologo >"$logs/build-$p.log" 2>&1 \
    || { cat "$logs/build-$p.log"; exit 1; }
done
[ -d "$STUBS_DATA/vistasoft/Program" ] || bash "$here/VistaSoft/make-vistasoft.sh" --root "$STUBS_DATA/vistasoft" $VISTASOFT_ARGS >/dev/null

signin=http://$STUBS_HOST:$SIGNIN_PORT cloud=http://$STUBS_HOST:$CLOUD_PORT storage=http://$STUBS_HOST:$STORAGE_PORT
run() { # name url args...
  local name=$1 url=$2; shift 2
  nohup dotnet "$STUBS_DATA/artifacts/bin/$name/debug/Lordatec.Stubs.$name.dll" --urls "$url" "$@" >"$logs/$name.log" 2>&1 &
  echo $! >"$pids/$name.pid"
}
run SignIn "$signin" --SignIn:Url="$signin" --SignIn:DataPath="$STUBS_DATA/signin"
run BackupStorage "$storage" --Storage:DataPath="$STUBS_DATA/storage" --Storage:Account=lordatecstub --Storage:Key="$STORAGE_KEY"
run CloudServer "$cloud" --SignIn:Url="$signin" --Cloud:DataPath="$STUBS_DATA/cloud" --Cloud:QuotaBytes="$CLOUD_QUOTA_BYTES" \
  --Storage:Url="$storage" --Storage:Key="$STORAGE_KEY"
nohup python3 "$here/VistaSoft/responder.py" "$STUBS_DATA/vistasoft/Program" >"$logs/VistaSoft.log" 2>&1 &
echo $! >"$pids/VistaSoft.pid"

for url in "$signin/.well-known/openid-configuration" "$cloud/api/CheckVersion?appId=VistaSoftCloudDrive" "$storage/"; do
  for _ in $(seq 60); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "$url" || true)
    [ "$code" != 000 ] && break
    sleep 0.5
  done
  [ "$code" != 000 ] || { echo "not answering: $url (logs in $logs)" >&2; exit 1; }
done

cat <<TEXT
Stand-ins up (logs: $logs; stop: $0 stop):
  sign-in (OIDC)      $signin   users: dentist@example.com (subscription), nosubscription@example.com; password: test
  cloud web API       $cloud/   (state: $cloud/)
  backup storage      $storage  (restic REST protocol)
  VistaSoft           $STUBS_DATA/vistasoft (restore responder running)
Service settings:
  LordatecId:Url = $signin
  LordatecId:Params =
  LordatecId:ClientId = vistasoft-cloud-drive-agent
  LordatecId:AccountParams = /account
  LordatecPay:Url = $cloud/
  WebClient:ProvisionUrl = $cloud/
  WebClient:BackupUrl = $cloud/
  AutoUpdate:VersionApiUrl = $cloud/
  VistaSoft:InstallPath = $STUBS_DATA/vistasoft/Program
  VistaSoft:DataPath = $STUBS_DATA/vistasoft/ProgramData
  Restic:StorageUrl = $storage
TEXT
