#!/usr/bin/env bash
# Regenerates the protobuf/gRPC C# code of 011 (Obrotec.Device.Proxy.Usb.Proto.V1) into src/Proto/V1/Generated/.
# Same tools and trimming as 014_Obrotec/proto/gen.sh: the types the part's own sources already hold
# (HlinkTransportProxyReflection with the embedded descriptor, ExclusiveLockOwner, the UsbDeviceProxy and
# UsbDiscoveryProxy service classes) are left out.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
shared="$(dirname "$part")/014_Obrotec/proto"
. "$shared/tools.sh"
tmp="$(mktemp -d)"
"$PROTOC" -I"$here" -I"$PROTO_INCLUDE" --csharp_out="$tmp" --grpc_out="$tmp" \
  --plugin=protoc-gen-grpc="$GRPC_PLUGIN" \
  "$here/hlink_transport_proxy.proto" "$here/usb_device_proxy.proto" "$here/usb_discovery_proxy.proto"
rm -rf "$part/src/Proto/V1/Generated"
python3 "$shared/trim.py" "$part/src/Proto" "$part/src/Proto/V1/Generated" "$tmp"/*.cs
rm -rf "$tmp"
