#!/usr/bin/env bash
# Regenerates src/Proto/Generated/ from the .proto files beside this script with protoc and
# grpc_csharp_plugin from the Grpc.Tools 2.85.0 package (through 014_Obrotec/proto/tools.sh). The two enums that
# src/Proto/V1/CameraServiceMessages.cs already holds are cut from the generated messages file.
# Usage: bash 013_RalroTia/proto/generate.sh
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
out="$part/src/Proto/Generated"

. "$(dirname "$part")/014_Obrotec/proto/tools.sh"

mkdir -p "$out"
"$PROTOC" -I "$here" -I "$PROTO_INCLUDE" \
  --csharp_out="$out" --grpc_out="$out" --plugin=protoc-gen-grpc="$GRPC_PLUGIN" \
  "$here/camera_service_messages.proto" "$here/camera_service.proto"

awk '/^ *#region Enums$/ { skip = 1; next } skip && /^ *#endregion/ { skip = 0; blank = 1; next }
     blank && /^ *$/ { blank = 0; next } { blank = 0 } !skip' \
  "$out/CameraServiceMessages.cs" > "$out/CameraServiceMessages.cs.tmp"
mv "$out/CameraServiceMessages.cs.tmp" "$out/CameraServiceMessages.cs"
