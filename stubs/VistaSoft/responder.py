#!/usr/bin/env python3
# Stand-in for VistaSoft's side of the restore hand-off, watching <install>/DeploymentConfig.json:
# - Configuration.CloudRestoreRequested = <target dir>: VistaSoft "shuts down" and answers with
#   Configuration.CloudRestoreActive = <target dir>;
# - then, once the service creates <target>/progress.json, it "reconstructs" the database from the
#   restored images: writes progress into progress.json, a report
#   <target>/DBReconstruct/recon_report_<time>.txt (an empty image counts as not reconstructed)
#   and deletes progress.json when done (or, with --fail, writes an error into it);
# - CloudRestoreRequested back to null: VistaSoft "starts up" and removes CloudRestoreActive.
# Usage: responder.py <install dir> [--fail]
import json, os, sys, time

install, fail = sys.argv[1], "--fail" in sys.argv
config_path = os.path.join(install, "DeploymentConfig.json")
handled = set()


def load():
    with open(config_path) as f:
        return json.load(f)


def save(doc):
    # Written in place: the service watches for changes of this very file.
    with open(config_path, "r+") as f:
        f.seek(0)
        json.dump(doc, f, indent=2)
        f.truncate()


def reconstruct(target):
    progress = os.path.join(target, "progress.json")
    time.sleep(1)
    images = [os.path.join(d, n) for d, _, names in os.walk(target) for n in names
              if n.lower().endswith((".dcm", ".jpg", ".ply"))]
    with open(progress, "w") as f:
        json.dump({"progress": 50}, f)
    if fail:
        with open(progress, "w") as f:
            json.dump({"error-type": "InternalError", "error-message": "The database could not be reconstructed.",
                       "technical-details": "responder.py --fail"}, f)
        print(f"restore of {target} failed (as asked)", flush=True)
        return
    failed = [i for i in images if os.path.getsize(i) == 0]
    report_dir = os.path.join(target, "DBReconstruct")
    os.makedirs(report_dir, exist_ok=True)
    with open(os.path.join(report_dir, time.strftime("recon_report_%Y%m%d_%H%M%S.txt")), "w") as f:
        f.write(f"{len(failed)} images could not be reconstructed.\n")
        f.write(f"{len(images)} images found.\n")
        f.writelines(i + "\n" for i in failed)
    time.sleep(1)
    os.remove(progress)
    print(f"restored {target}: {len(images)} images, {len(failed)} not reconstructed", flush=True)


print(f"watching {config_path}", flush=True)
while True:
    time.sleep(0.5)
    try:
        doc = load()
    except (OSError, ValueError):
        continue  # missing, or being written by the service
    conf = doc.setdefault("Configuration", {})
    requested, active = conf.get("CloudRestoreRequested"), conf.get("CloudRestoreActive")
    try:
        if requested and requested != active:
            conf["CloudRestoreActive"] = requested
            save(doc)
            print(f"shut down for restore into {requested}", flush=True)
        elif not requested and active:
            del conf["CloudRestoreActive"]
            save(doc)
            handled.clear()
            print("started up", flush=True)
        elif active and active not in handled and os.path.exists(os.path.join(active, "progress.json")):
            handled.add(active)
            reconstruct(active)
    except OSError as e:
        print(f"retrying: {e}", flush=True)
