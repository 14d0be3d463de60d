/*
 * Gives a feature option's certificate text as UTF-8 bytes.
 */
using System.Text;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Extensions;

public static class FeatureOptionExtension
{
  public static byte[] CertificateData(this FeatureOption feature)
  {
    return Encoding.UTF8.GetBytes(feature.Certificate);
  }
}
