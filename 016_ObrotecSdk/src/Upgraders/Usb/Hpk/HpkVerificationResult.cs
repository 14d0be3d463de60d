/*
 * Outcome of checking an HPK file; only Valid means it passed.
 */
namespace Obrotec.Sdk.Upgraders.Usb.Hpk;

internal enum HpkVerificationResult
{
  Valid,
  FileDoesNotExist,
  InvalidHeader,
  InvalidAppVersion,
  FileHashMismatch
}
