#!/bin/sh
# Stand-in for an InstallShield patch executable (Windows only). Settings come from the
# environment:
#   PATCH_UPGRADE_CODE   upgrade code written into the patch XML (empty: no UpgradeCode element)
#   PATCH_EXTRACT_EXIT   exit code of the extraction call (default 0)
#   PATCH_INSTALL_EXIT   exit code of the installation call (default 0)
# Extraction (/b"folder") writes FA_Generic_Patch.msp, whose content is the patch XML; installation
# writes the /debuglog file and the MSI log named in /v"/l*v ...", each holding the arguments.
folder=""
for arg in "$@"; do
  case "$arg" in
    /b*) folder="${arg#/b}" ;;
  esac
done

if [ -n "$folder" ]; then
  if [ -n "$PATCH_UPGRADE_CODE" ]; then
    code="<UpgradeCode>$PATCH_UPGRADE_CODE</UpgradeCode>"
  else
    code=""
  fi
  printf '<MsiPatch><TargetProduct>%s</TargetProduct></MsiPatch>' "$code" > "$folder/FA_Generic_Patch.msp"
  exit "${PATCH_EXTRACT_EXIT:-0}"
fi

for arg in "$@"; do
  case "$arg" in
    /debuglog*) echo "InstallShield patch arguments: $*" > "${arg#/debuglog}" ;;
    /v/l\*v*) msilog="${arg#*\"}"; echo "MSI arguments: $*" > "${msilog%\"}" ;;
  esac
done
exit "${PATCH_INSTALL_EXIT:-0}"
