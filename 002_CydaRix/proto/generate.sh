#!/usr/bin/env bash
# Regenerates src/Garlanix/Proto/Generated/ from the .proto files beside this script with protoc
# from the Grpc.Tools 2.85.0 package (through 014_Obrotec/proto/tools.sh). The types that src/Garlanix/Proto/ already
# holds (GarlanixSyncLocal.cs: SyncConnectionState, SyncUpdateState; RoomOccupancyMode.cs:
# RoomOccupancyMode; HudDevice.cs: SetRightSightConfigurationResponse,
# SetAntiFlickerConfigurationRequest) are cut from the generated files.
# Usage: bash 002_CydaRix/proto/generate.sh
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
out="$part/src/Garlanix/Proto/Generated"

. "$(dirname "$part")/014_Obrotec/proto/tools.sh"

mkdir -p "$out"
"$PROTOC" -I "$here" --csharp_out="$out" \
  "$here/room_occupancy_mode.proto" "$here/garlanix_sync_local.proto" \
  "$here/video_settings_requests.proto" "$here/garlanix_sync_message.proto"

# Drops the file's top-level enums (the "#region Enums" block).
strip_enums() {
  awk '/^ *#region Enums$/ { skip = 1; next } skip && /^ *#endregion/ { skip = 0; blank = 1; next }
       blank && /^ *$/ { blank = 0; next } { blank = 0 } !skip' "$1" > "$1.tmp"
  mv "$1.tmp" "$1"
}

# Drops the named top-level message classes with the attribute and comment lines above them.
strip_classes() {
  local file="$1"; shift
  awk -v names="$*" '
    BEGIN { n = split(names, list, " "); for (i = 1; i <= n; i++) drop[list[i]] = 1 }
    skip { if ($0 ~ /^  }$/) { skip = 0; blank = 1 } next }
    blank && /^ *$/ { blank = 0; next }
    { blank = 0 }
    /^  (\/\/\/|\[)/ { held = held $0 "\n"; next }
    /^  public sealed partial class / { if ($5 in drop) { held = ""; skip = 1; next } }
    { printf "%s", held; held = ""; print }
    END { printf "%s", held }' "$file" > "$file.tmp"
  mv "$file.tmp" "$file"
}

strip_enums "$out/RoomOccupancyMode.cs"
strip_enums "$out/GarlanixSyncLocal.cs"
strip_classes "$out/VideoSettingsRequests.cs" SetRightSightConfigurationResponse SetAntiFlickerConfigurationRequest
