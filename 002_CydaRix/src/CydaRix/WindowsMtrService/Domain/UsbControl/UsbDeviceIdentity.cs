using System;
using System.Collections.Generic;

namespace CydaRix.WindowsMtrService.Domain.UsbControl {
    /// <summary>
    /// Shared identity contract for addressing a USB device, used both at claim time (how the binding is
    /// persisted) and at detect time (how the device is located). Keeping these in one place is the
    /// cross-fire guard: a claimed Obrotec speakerphone must never collide with a same-model Logitech Rally
    /// bar that shares the detect request, so every surface that touches a device agrees on exactly which
    /// identifier is required and refuses to act when a match is absent or ambiguous.
    /// </summary>
    public static class UsbDeviceIdentity {
        public const string ObrotecSerialKind = "serial";
        public const string LogitechProductUuidKind = "productUuid";

        /// <summary>
        /// Returns true and the trimmed value when the supplied identifier is present after trimming.
        /// Whitespace-only input is treated as absent so callers do not persist or match on a meaningless token.
        /// </summary>
        public static bool TryNormalize(string? value, out string normalized) {
            // Null becomes empty, and trimming makes whitespace-only input count as absent.
            // Example: "  AB12 " gives "AB12" and true.
            normalized = (value ?? string.Empty).Trim();
            return normalized.Length > 0;
        }

        /// <summary>
        /// Guards an identity being persisted at claim time: an empty or whitespace-only serial/UUID is
        /// rejected outright rather than silently stored as an empty string, which would otherwise make the
        /// binding impossible to honour later and would leave the claim ambiguous across hardware.
        /// </summary>
        /// <exception cref="UsbDeviceIdentityException">Thrown when the identifier is missing.</exception>
        public static string Require(string? value, string kind) {
            if (!TryNormalize(value, out var normalized)) {
                // kind appears in the message as given, for example "serial is required to address
                // a USB device."
                throw new UsbDeviceIdentityException($"{kind} is required to address a USB device.");
            }

            return normalized;
        }

        /// <summary>
        /// Resolves the single device backing a USB controller from the identity-filtered candidate set.
        /// Non-exclusive operations (task groups) must never fall back to the controller-type default
        /// (the first connected device of that type) when an identity was supplied: under multi-device
        /// load that silently drives a different unit than the one the operator addressed.
        /// </summary>
        /// <exception cref="UsbDeviceNotFoundException">No candidate matches the supplied identity.</exception>
        /// <exception cref="UsbDeviceAmbiguousException">More than one candidate shares the supplied identity.</exception>
        public static T RequireUniqueMatch<T>(IReadOnlyList<T> matches, string kind, string value) {
            ArgumentNullException.ThrowIfNull(matches);

            // Zero matches and several matches raise different exception types so callers can tell
            // them apart. Both derive from UsbDeviceIdentityException, so catching the base type
            // catches all three failures.
            if (matches.Count == 0) {
                throw new UsbDeviceNotFoundException(kind, value);
            }

            if (matches.Count > 1) {
                throw new UsbDeviceAmbiguousException(kind, value, matches.Count);
            }

            // Reached only when exactly one candidate matched.
            return matches[0];
        }
    }

    /// <summary>
    /// A claimed unit refused to persist without the mandatory identifier. Surfaced (rather than logged and
    /// swallowed) so an operator immediately sees that a claim request omitted what is needed to tell the
    /// device apart from its neighbours, instead of discovering later that the binding could not be honoured.
    /// </summary>
    public class UsbDeviceIdentityException : Exception {
        public UsbDeviceIdentityException(string message) : base(message) {
        }
    }

    /// <summary>
    /// No connected device matches the addressed identity. Distinct from returning an empty/not-found result
    /// so the caller sees exactly which unit was missing rather than a generic "device unavailable".
    /// </summary>
    public sealed class UsbDeviceNotFoundException : UsbDeviceIdentityException {
        public UsbDeviceNotFoundException(string kind, string value) : base(
            $"No USB device with {kind} '{value}' is connected to this host.") {
            Kind = kind;
            Value = value;
        }

        public string Kind {
            get;
        }

        public string Value {
            get;
        }
    }

    /// <summary>
    /// Two or more connected devices share the addressed identity. Exposed as its own type so the cross-fire
    /// guard is observable (the whole point of a unique operation): an ambiguous address must never resolve
    /// to an arbitrary unit.
    /// </summary>
    public sealed class UsbDeviceAmbiguousException : UsbDeviceIdentityException {
        public UsbDeviceAmbiguousException(string kind, string value, int matchCount) : base(
            $"Multiple USB devices ({matchCount}) share {kind} '{value}'; refusing first-match to avoid cross-fire.") {
            Kind = kind;
            Value = value;
            MatchCount = matchCount;
        }

        public string Kind {
            get;
        }

        public string Value {
            get;
        }

        public int MatchCount {
            get;
        }
    }
}
