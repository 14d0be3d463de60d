/*
 * Describes the fixed-size header that precedes each cpio archive entry, so the header can be
 * marshaled straight from raw bytes. Sequential layout with an ANSI char set maps every char to
 * one byte, so the struct spans 6 + 13 × 8 = 110 bytes. That size and field order match the cpio
 * newc ASCII header.
 */
using System.Runtime.InteropServices;
using Obrotec.Sdk.Upgraders.Usb.Hpk;

namespace Obrotec.Sdk.Upgraders.Ip.Cpio;

#pragma warning disable CS0649 // Field 'CpioHeader.X' is never assigned to, and will always have its default value 0

/// <summary>
/// The header for the cpio header upgrade file. The files is based on the cpio format
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
internal struct CpioHeader
{
  /// <summary>
  /// The six-character signature that identifies the header format.
  /// </summary>
  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
  internal char[] Magic;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Ino;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Mode;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Uid;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Gid;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Nlink;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Mtime;

  /// <summary>
  /// Like the other 8-character fields, this holds ASCII hexadecimal digits in the newc format; it
  /// gives the entry's data length.
  /// </summary>
  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Filesize;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Maj;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Min;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Rmaj;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Rmin;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Namesize;

  [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
  internal char[] Chksum;
}
