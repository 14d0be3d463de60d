#!/usr/bin/env bash
# Regenerates the protobuf/gRPC C# code of 014 (Obrotec.CameraProto) into src/CameraProto/Generated/.
# protoc and grpc_csharp_plugin come from the Grpc.Tools NuGet package (restored into a scratch folder under /tmp
# unless GRPC_TOOLS points at an unpacked Grpc.Tools package). The types the part's own sources already hold
# (ObrotecReflection with the embedded descriptor, the enums, PlazaConfig, ClusterConfig, FocusArea) are left out.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
. "$here/tools.sh"
tmp="$(mktemp -d)"
"$PROTOC" -I"$here" -I"$PROTO_INCLUDE" --csharp_out="$tmp" --grpc_out="$tmp" \
  --plugin=protoc-gen-grpc="$GRPC_PLUGIN" "$here/obrotec.proto"
rm -rf "$part/src/CameraProto/Generated"
python3 "$here/trim.py" "$part/src" "$part/src/CameraProto/Generated" "$tmp"/*.cs
rm -rf "$tmp"
