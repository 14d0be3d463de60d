#!/usr/bin/env bash
# Regenerates src/Garlanix/Proto/Generated/ from the .proto files beside this script with protoc
# from the Grpc.Tools 2.85.0 package (restored into a scratch folder, or taken from
# GRPC_TOOLS=<path of the package's 2.85.0 folder>). The types that src/Garlanix/Proto/ already
# holds (GarlanixSyncLocal.cs: SyncConnectionState, SyncUpdateState; RoomOccupancyMode.cs:
# RoomOccupancyMode; HudDevice.cs: SetRightSightConfigurationResponse,
# SetAntiFlickerConfigurationRequest) are cut from the generated files.
# Usage: bash 002_CydaRix/proto/generate.sh
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
out="$part/src/Garlanix/Proto/Generated"

if [ -z "${GRPC_TOOLS:-}" ]; then
  scratch="$(mktemp -d)"
  trap 'rm -rf "$scratch"' EXIT
  cat > "$scratch/tools.csproj" <<'XML'
<Project Sdk="Microsoft.NET.Sdk">
  <PropertyGroup><TargetFramework>net10.0</TargetFramework><ManagePackageVersionsCentrally>false</ManagePackageVersionsCentrally></PropertyGroup>
  <ItemGroup><PackageReference Include="Grpc.Tools" Version="2.85.0" /></ItemGroup>
</Project>
XML
  echo '<Project/>' > "$scratch/Directory.Build.props"
  echo '<Project/>' > "$scratch/Directory.Packages.props"
  dotnet restore "$scratch/tools.csproj" --packages "$scratch/pkgs" >/dev/null
  GRPC_TOOLS="$scratch/pkgs/grpc.tools/2.85.0"
fi

case "$(uname -s)-$(uname -m)" in
  Linux-aarch64|Linux-arm64) platform=linux_arm64 ;;
  Linux-x86_64) platform=linux_x64 ;;
  Darwin-*) platform=macosx_universal ;;
  *) platform=windows_x64 ;;
esac
protoc="$GRPC_TOOLS/tools/$platform/protoc"
chmod +x "$protoc" 2>/dev/null || true

mkdir -p "$out"
"$protoc" -I "$here" --csharp_out="$out" \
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
