#!/usr/bin/env bash
# Regenerates src/Proto/Generated/ from the .proto files beside this script with protoc and
# grpc_csharp_plugin from the Grpc.Tools 2.85.0 package (restored into a scratch folder, or taken
# from GRPC_TOOLS=<path of the package's 2.85.0 folder>). The two enums that
# src/Proto/V1/CameraServiceMessages.cs already holds are cut from the generated messages file.
# Usage: bash 013_RalroTia/proto/generate.sh
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
part="$(dirname "$here")"
out="$part/src/Proto/Generated"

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
bin="$GRPC_TOOLS/tools/$platform"
chmod +x "$bin/protoc" "$bin/grpc_csharp_plugin" 2>/dev/null || true

mkdir -p "$out"
"$bin/protoc" -I "$here" -I "$GRPC_TOOLS/build/native/include" \
  --csharp_out="$out" --grpc_out="$out" --plugin=protoc-gen-grpc="$bin/grpc_csharp_plugin" \
  "$here/camera_service_messages.proto" "$here/camera_service.proto"

awk '/^ *#region Enums$/ { skip = 1; next } skip && /^ *#endregion/ { skip = 0; blank = 1; next }
     blank && /^ *$/ { blank = 0; next } { blank = 0 } !skip' \
  "$out/CameraServiceMessages.cs" > "$out/CameraServiceMessages.cs.tmp"
mv "$out/CameraServiceMessages.cs.tmp" "$out/CameraServiceMessages.cs"
