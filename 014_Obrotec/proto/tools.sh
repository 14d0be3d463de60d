# Sourced by gen.sh: sets PROTOC, GRPC_PLUGIN and PROTO_INCLUDE from the Grpc.Tools NuGet package.
GRPC_TOOLS_VERSION=2.85.0
if [ -z "${GRPC_TOOLS:-}" ]; then
  scratch=/tmp/grpc-tools-$GRPC_TOOLS_VERSION
  if [ ! -d "$scratch/pkgs/grpc.tools/$GRPC_TOOLS_VERSION" ]; then
    mkdir -p "$scratch"
    cat > "$scratch/restore.csproj" <<XML
<Project Sdk="Microsoft.NET.Sdk">
  <PropertyGroup><TargetFramework>net10.0</TargetFramework><ManagePackageVersionsCentrally>false</ManagePackageVersionsCentrally></PropertyGroup>
  <ItemGroup><PackageReference Include="Grpc.Tools" Version="$GRPC_TOOLS_VERSION" PrivateAssets="all" /></ItemGroup>
</Project>
XML
    dotnet restore "$scratch/restore.csproj" --packages "$scratch/pkgs" >/dev/null
  fi
  GRPC_TOOLS="$scratch/pkgs/grpc.tools/$GRPC_TOOLS_VERSION"
fi
case "$(uname -m)" in
  aarch64|arm64) arch=linux_arm64 ;;
  x86_64) arch=linux_x64 ;;
  *) arch=linux_x86 ;;
esac
PROTOC="$GRPC_TOOLS/tools/$arch/protoc"
GRPC_PLUGIN="$GRPC_TOOLS/tools/$arch/grpc_csharp_plugin"
PROTO_INCLUDE="$GRPC_TOOLS/build/native/include"
chmod +x "$PROTOC" "$GRPC_PLUGIN"
