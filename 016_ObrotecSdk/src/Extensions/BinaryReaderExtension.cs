/*
 * Byte-level helpers: skipping forward in a reader, finding a byte sequence by absolute stream
 * position, and formatting bytes as lowercase hex.
 */
using System.Globalization;
using System.Text;

namespace Obrotec.Sdk.Extensions;

internal static class BinaryReaderExtension
{
  /// <summary>
  /// Skips ahead by reading and discarding pos bytes; a zero or negative pos does nothing.
  /// </summary>
  public static void RelativeSeek(this BinaryReader reader, int pos)
  {
    if (pos > 0)
    {
      reader.ReadBytes(pos);
    }
  }

  /// <summary>
  /// Tries each absolute position up to Length minus the sequence length, e.g. up to 7 for a
  /// 10-byte stream and a 3-byte sequence; the stream position is left moved.
  /// </summary>
  public static int IndexOf(this BinaryReader reader, byte[] sequence, int startIndex = 0)
  {
    for (var index = startIndex; index <= reader.BaseStream.Length - sequence.Length; index++)
    {
      if (reader.HasSequenceOnIndex(sequence, index))
      {
        return index;
      }
    }

    return -1;
  }

  public static bool HasSequenceOnIndex(this BinaryReader reader, byte[] sequence, int index)
  {
    if (reader.BaseStream.Length - sequence.Length < index)
    {
      return false;
    }

    reader.BaseStream.Position = index;
    var offset = 0;
    while (offset < sequence.Length)
    {
      if (reader.BaseStream.ReadByte() != sequence[offset++])
      {
        return false;
      }
    }

    return true;
  }


  /// <summary>
  /// Two lowercase digits per byte, e.g. {0x0A, 0xFF} gives "0aff".
  /// </summary>
  public static string ToHexString(this byte[] bytes)
  {
    StringBuilder builder = new (bytes.Length * 2);
    foreach (var @byte in bytes)
    {
      builder.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", @byte);
    }

    return builder.ToString();
  }
}
