/*
 * Converts the device's model objects to MessagePack maps keyed by strings, and converts them
 * back. A caller asks GeneratedMessagePackResolver.Instance for the formatter of a type T.
 * FormatterCache<T> then asks GeneratedMessagePackResolverGetFormatterHelper once; the helper maps
 * the type to a slot number and builds the matching formatter, and the cache keeps that result for
 * every later request. Each model formatter writes a map whose header count equals the pairs it
 * writes, using key bytes that are already encoded. It reads a map by matching key bytes first by
 * length and then by content, and skips any key it does not know. Nested models, strings, dates,
 * nullable doubles and arrays go back through options.Resolver, so that resolver must supply those
 * types or GetFormatterWithVerify throws.
 */
#pragma warning disable 219
#pragma warning disable 162
#pragma warning disable CS0105

namespace MessagePack
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;

    using global::MessagePack;

    /// <summary>
    /// Returns formatters only for the model types listed in the helper below. For every other
    /// type, such as string, DateTime or Nullable&lt;double&gt;, it returns null, so the caller
    /// must get those formatters from another resolver. The formatters here look those types up
    /// through options.Resolver rather than through this class.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// The one shared instance. The private constructor below stops other code from creating
        /// more, and FormatterCache is static per T, so any second instance would share the same
        /// cached formatters anyway.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        private GeneratedMessagePackResolver()
        {

        }

        /// <summary>
        /// Reads the static field of FormatterCache&lt;T&gt;. The first access for a given T runs
        /// that class's static constructor, and the runtime runs it once per T even when threads
        /// call at the same time. So the type lookup and the formatter allocation happen once per
        /// type, and every later call is a plain field read with no locking.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// Each closed type FormatterCache&lt;SomeModel&gt; has its own copy of the static field,
        /// so the generic class itself acts as a lock-free cache keyed by T. No dictionary lookup
        /// is needed after the first call.
        /// </summary>
        private static class FormatterCache<T>
        {
            /// <summary>
            /// Stays null when the helper does not know T, and GetFormatter then returns that null
            /// to the caller.
            /// </summary>
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            static FormatterCache()
            {
                // The lookup uses the exact runtime Type. Only the listed types match, so a
                // subclass of a model, or a List of a model instead of an array, gets null here.
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    // The cast requires the helper to pair each type with a formatter for exactly
                    // that type. If it does not, the cast throws inside this static constructor.
                    // The runtime then raises a TypeInitializationException on every later use of
                    // FormatterCache<T> for that T, not only the first.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }
    }

    /// <summary>
    /// Maps each supported type to a slot number, then builds a new formatter for that slot. The
    /// dictionary and the switch in GetFormatter must agree slot for slot: slot 12 must be
    /// FramingBbox in both.
    /// </summary>
    internal static class GeneratedMessagePackResolverGetFormatterHelper
    {
        /// <summary>
        /// Filled once in the static constructor and only read afterwards. Because the dictionary
        /// no longer changes, concurrent TryGetValue calls from different FormatterCache
        /// initialisers can run side by side.
        /// </summary>
        private static readonly global::System.Collections.Generic.Dictionary<global::System.Type, int> lookup;

        static GeneratedMessagePackResolverGetFormatterHelper()
        {
            // Capacity 34 matches the 34 entries, slots 0 through 33, so filling the dictionary
            // needs no resize. Listing a type twice would throw while this static constructor
            // runs. Giving two types the same slot would instead build the wrong formatter for one
            // of them and fail the cast in FormatterCache. A new model needs a new unique slot
            // here and a matching case below.
            lookup = new global::System.Collections.Generic.Dictionary<global::System.Type, int>(34)
            {
                {typeof(global::Obrotec.Device.Client.Usb.Models.FramingBbox[]), 0 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.Prediction[]), 1 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.AutozoomMode), 2 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.AutozoomRequest), 3 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.AutozoomResponse), 4 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.BacFsbl), 5 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.Bbox), 6 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.CameraModeInfoWrite), 7 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.ColorPreset), 8 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.ColorPresets), 9 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatus), 10 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.Framing), 11 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.FramingBbox), 12 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.GalleryViewFramings), 13 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.GetLogResponse), 14 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.GetTimeResponse), 15 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.HcpWriteRequest), 16 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.HcpWriteResponse), 17 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.HpkRunRequest), 18 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.Prediction), 19 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.PredictionsContainer), 20 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.ProductInfo), 21 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.Ptz), 22 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.PtzPresets), 23 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.RunHpkResponse), 24 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.SetColorPreset), 25 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.SetPreset), 26 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.SetPtzResponse), 27 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.SetTimeRequest), 28 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.SetTimeResponse), 29 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.StreamStatus), 30 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.TunneledGrpcRequest), 31 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.TunneledGrpcResponse), 32 },
                {typeof(global::Obrotec.Device.Client.Usb.Models.UpgradeStatus), 33 },
            };
        }

        /// <summary>
        /// Builds a fresh formatter object on each call. Reuse comes from FormatterCache, which
        /// calls this once per type. An unlisted type gives null rather than an exception, so the
        /// caller decides what to do when this resolver has nothing.
        /// </summary>
        internal static object GetFormatter(global::System.Type t)
        {
            int key;
            // TryGetValue fails for any type not in the table, for example typeof(string) or
            // typeof(FramingBbox[][]), and null goes back to the cache.
            if (!lookup.TryGetValue(t, out key)) return null;

            // Each case constructs the formatter named for its slot's type; the constructors take
            // no arguments and hold no per-call state.
            switch (key)
            {
                // The two array slots use the library's ArrayFormatter. It writes an array header
                // with the element count and then each element through options.Resolver. With this
                // resolver in place, those elements get the formatters from slots 12 and 19.
                case 0: return new global::MessagePack.Formatters.ArrayFormatter<global::Obrotec.Device.Client.Usb.Models.FramingBbox>();
                case 1: return new global::MessagePack.Formatters.ArrayFormatter<global::Obrotec.Device.Client.Usb.Models.Prediction>();
                // The enum slot uses AutozoomModeFormatter, which stores the value as an unsigned
                // integer, not as a name.
                case 2: return new Obrotec.Device.Client.Usb.Models.AutozoomModeFormatter();
                case 3: return new Obrotec.Device.Client.Usb.Models.AutozoomRequestFormatter();
                case 4: return new Obrotec.Device.Client.Usb.Models.AutozoomResponseFormatter();
                case 5: return new Obrotec.Device.Client.Usb.Models.BacFsblFormatter();
                case 6: return new Obrotec.Device.Client.Usb.Models.BboxFormatter();
                case 7: return new Obrotec.Device.Client.Usb.Models.CameraModeInfoWriteFormatter();
                case 8: return new Obrotec.Device.Client.Usb.Models.ColorPresetFormatter();
                case 9: return new Obrotec.Device.Client.Usb.Models.ColorPresetsFormatter();
                case 10: return new Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatusFormatter();
                case 11: return new Obrotec.Device.Client.Usb.Models.FramingFormatter();
                case 12: return new Obrotec.Device.Client.Usb.Models.FramingBboxFormatter();
                case 13: return new Obrotec.Device.Client.Usb.Models.GalleryViewFramingsFormatter();
                case 14: return new Obrotec.Device.Client.Usb.Models.GetLogResponseFormatter();
                case 15: return new Obrotec.Device.Client.Usb.Models.GetTimeResponseFormatter();
                case 16: return new Obrotec.Device.Client.Usb.Models.HcpWriteRequestFormatter();
                case 17: return new Obrotec.Device.Client.Usb.Models.HcpWriteResponseFormatter();
                case 18: return new Obrotec.Device.Client.Usb.Models.HpkRunRequestFormatter();
                case 19: return new Obrotec.Device.Client.Usb.Models.PredictionFormatter();
                case 20: return new Obrotec.Device.Client.Usb.Models.PredictionsContainerFormatter();
                case 21: return new Obrotec.Device.Client.Usb.Models.ProductInfoFormatter();
                case 22: return new Obrotec.Device.Client.Usb.Models.PtzFormatter();
                case 23: return new Obrotec.Device.Client.Usb.Models.PtzPresetsFormatter();
                case 24: return new Obrotec.Device.Client.Usb.Models.RunHpkResponseFormatter();
                case 25: return new Obrotec.Device.Client.Usb.Models.SetColorPresetFormatter();
                case 26: return new Obrotec.Device.Client.Usb.Models.SetPresetFormatter();
                case 27: return new Obrotec.Device.Client.Usb.Models.SetPtzResponseFormatter();
                case 28: return new Obrotec.Device.Client.Usb.Models.SetTimeRequestFormatter();
                case 29: return new Obrotec.Device.Client.Usb.Models.SetTimeResponseFormatter();
                case 30: return new Obrotec.Device.Client.Usb.Models.StreamStatusFormatter();
                case 31: return new Obrotec.Device.Client.Usb.Models.TunneledGrpcRequestFormatter();
                case 32: return new Obrotec.Device.Client.Usb.Models.TunneledGrpcResponseFormatter();
                case 33: return new Obrotec.Device.Client.Usb.Models.UpgradeStatusFormatter();
                default: return null;
            }
        }
    }
}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 219
#pragma warning restore 162


#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 219
#pragma warning restore 162

namespace Obrotec.Device.Client.Usb.Models
{
    using System;
    using System.Buffers;
    using MessagePack;

    #pragma warning disable 219

    /// <summary>
    /// Writes an AutozoomRequest as a one-entry map and reads it back. The single value goes
    /// through whatever formatter options.Resolver returns for AutozoomMode; with this resolver
    /// that is the unsigned-integer enum formatter.
    /// </summary>
    internal sealed class AutozoomRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.AutozoomRequest>
    {
        /// <summary>
        /// The key, already encoded as a MessagePack string: one header byte followed by the key
        /// bytes. WriteRaw copies all of it into the output. Deserialize compares against Slice(1),
        /// which drops the header, because ReadStringSpan returns only the key bytes. So this
        /// 5-byte table matches a 4-byte key, which is why case 4 tests it. C# stores a constant
        /// byte array returned as ReadOnlySpan&lt;byte&gt; as static data, so calls allocate
        /// nothing.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Mode() => new byte[5] { 164, 109, 111, 100, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.AutozoomRequest value, MessagePackSerializerOptions options)
        {
            // A null request becomes a single MessagePack nil with no map. Deserialize turns that
            // nil back into null, so null round-trips.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // The count must equal the number of key-value pairs that follow, here one. If the two
            // disagree, a reader consumes the wrong number of entries and loses its place in the
            // stream.
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Mode());
            // GetFormatterWithVerify throws if options.Resolver has no formatter for AutozoomMode.
            // By then the map header and key are already in the writer, so the output holds an
            // incomplete map.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.AutozoomMode>().Serialize(ref writer, value.Mode, options);
        }

        /// <summary>
        /// Starts from a new AutozoomRequest and sets only the fields whose keys appear. Missing
        /// keys keep the constructor's defaults, an empty map gives an all-default object, and a
        /// repeated key leaves the last value read.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.AutozoomRequest Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            // A nil in place of the map returns null without touching the depth counter, so the
            // decrement at the end is never reached without its matching step.
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep raises reader.Depth and throws once it passes the nesting limit set in
            // options.Security. The matching reader.Depth-- before returning restores the count,
            // so sibling values after this one are checked at the right level.
            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            // Only a map is accepted; a value stored as an array or a scalar makes ReadMapHeader
            // throw. The returned count drives the loop, one key and one value per turn.
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.AutozoomRequest();
            
            for (int i = 0; i < length; i++)
            {
                // Reads the key's raw bytes without building a string. The switch then filters by
                // byte length before any content comparison, so most wrong keys are rejected by
                // one integer test.
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 4:
                        // GetKey packs up to eight of the key's leading bytes into one ulong and
                        // advances the span past them. The constant is the same packing of the
                        // expected key, so one integer comparison replaces a byte-by-byte loop.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 1701080941UL)
                        {
                            // Reading the value here consumes it, so continue must jump past
                            // reader.Skip below. Falling through would skip the next key instead
                            // and put the loop out of step.
                            result.Mode = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.AutozoomMode>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                // A key that matched no case arrives here, and its value is skipped whole, nested
                // maps and arrays included. Extra keys are ignored rather than rejected, and the
                // loop stays aligned on key-value pairs.
                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an AutozoomResponse as a two-entry map of a boolean and a string, and reads it back.
    /// Both keys are longer than eight bytes, so it matches them with a full byte comparison
    /// instead of a packed integer.
    /// </summary>
    internal sealed class AutozoomResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.AutozoomResponse>
    {
        /// <summary>
        /// The 16-byte table holds a 15-byte key after its header byte, which is why case 15 below
        /// tests it.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_AutozoomActive() => new byte[16] { 175, 97, 117, 116, 111, 122, 111, 111, 109, 45, 97, 99, 116, 105, 118, 101 };
        /// <summary>
        /// This table is not the same byte sequence as ProductInfoFormatter's GetSpan_AutozoomMode;
        /// the two differ in one byte. So the keys of the two types are distinct on the wire even
        /// though the member names match.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_AutozoomMode() => new byte[14] { 173, 97, 117, 116, 111, 122, 111, 111, 109, 45, 109, 111, 100, 101 };

        /// <summary>
        /// Writes the boolean directly with no resolver lookup, and sends the string through the
        /// resolver's string formatter.
        /// </summary>
        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.AutozoomResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_AutozoomActive());
            writer.Write(value.AutozoomActive);
            writer.WriteRaw(GetSpan_AutozoomMode());
            // The string formatter writes a null AutozoomMode as nil. The key is still present,
            // and the value reads back as null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AutozoomMode, options);
        }

        /// <summary>
        /// Reads the two keys in whatever order the sender used. Each one is first bucketed by
        /// length, 15 or 13, and then compared in full.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.AutozoomResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.AutozoomResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 15:
                        // SequenceEqual against Slice(1) compares all 15 key bytes. The length
                        // case already guarantees equal lengths, so only the content can differ
                        // here.
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_AutozoomActive().Slice(1)))
                        {
                            // ReadBoolean throws when the value is not a MessagePack boolean, for
                            // example the integer 1, and that aborts the whole read.
                            result.AutozoomActive = reader.ReadBoolean();
                        
                            continue;
                        }
                        break;
                    case 13:
                        // The 14-byte table minus its header gives the 13 bytes checked here.
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_AutozoomMode().Slice(1)))
                        {
                            result.AutozoomMode = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a BacFsbl as a map of two strings, both through the resolver's string formatter, and
    /// reads them back by exact key bytes. ProductInfoFormatter nests this map under one of its own
    /// keys.
    /// </summary>
    internal sealed class BacFsblFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.BacFsbl>
    {
        /// <summary>
        /// An 18-byte table, so the key is 17 bytes and is matched in case 17.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_RamBootSelector() => new byte[18] { 177, 114, 97, 109, 95, 98, 111, 111, 116, 95, 115, 101, 108, 101, 99, 116, 111, 114 };
        /// <summary>
        /// A 14-byte table, so the key is 13 bytes and is matched in case 13. The two keys differ
        /// in length, so each length case has at most one candidate.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_BootDecision() => new byte[14] { 173, 98, 111, 111, 116, 95, 100, 101, 99, 105, 115, 105, 111, 110 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.BacFsbl value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Two pairs follow, so the header says 2. Both values can be nil when the strings are
            // null.
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_RamBootSelector());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.RamBootSelector, options);
            writer.WriteRaw(GetSpan_BootDecision());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.BootDecision, options);
        }

        /// <summary>
        /// A key of length 17 or 13 whose bytes don't match exactly is skipped like any unknown
        /// key. That field keeps the default set by the BacFsbl constructor.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.BacFsbl Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.BacFsbl();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 17:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_RamBootSelector().Slice(1)))
                        {
                            // A nil value here leaves RamBootSelector null, because the string
                            // formatter accepts nil.
                            result.RamBootSelector = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 13:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_BootDecision().Slice(1)))
                        {
                            result.BootDecision = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a Bbox as four unsigned integers keyed by short strings, without using the resolver.
    /// It reads them back with packed-key matches only, because every key fits in eight bytes.
    /// </summary>
    internal sealed class BboxFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.Bbox>
    {
        /// <summary>
        /// The tables of 2, 2, 6 and 7 bytes give keys of 1, 1, 5 and 6 bytes, which are the length
        /// cases 1, 5 and 6 below. The two one-byte keys share case 1 and are told apart by an
        /// inner switch.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_X() => new byte[2] { 161, 120 };
        static global::System.ReadOnlySpan<byte> GetSpan_Y() => new byte[2] { 161, 121 };
        static global::System.ReadOnlySpan<byte> GetSpan_Width() => new byte[6] { 165, 119, 105, 100, 116, 104 };
        static global::System.ReadOnlySpan<byte> GetSpan_Height() => new byte[7] { 166, 104, 101, 105, 103, 104, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.Bbox value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // No resolver is read, because every member is a primitive written directly.
            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_X());
            // Write(uint) picks the shortest integer encoding, so small coordinates take a single
            // byte on the wire.
            writer.Write(value.X);
            writer.WriteRaw(GetSpan_Y());
            writer.Write(value.Y);
            writer.WriteRaw(GetSpan_Width());
            writer.Write(value.Width);
            writer.WriteRaw(GetSpan_Height());
            writer.Write(value.Height);
        }

        /// <summary>
        /// Every value read here is a uint, so the sender must store non-negative integers under
        /// these keys.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.Bbox Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.Bbox();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 1:
                        // The inner switch tells the two one-byte keys apart by their packed
                        // value. Any other one-byte key breaks out of both switches and its value
                        // is skipped.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 120UL:
                                // ReadUInt32 throws if the stored integer is negative or larger
                                // than a uint can hold, so a sender's -1 fails here instead of
                                // wrapping.
                                result.X = reader.ReadUInt32();
                                continue;
                            case 121UL:
                                result.Y = reader.ReadUInt32();
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 5:
                        // The same constant appears in FramingBboxFormatter, whose width table has
                        // the same bytes. The two types share their key names and differ only in
                        // number type.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 448629336439UL)
                        {
                            result.Width = reader.ReadUInt32();
                        
                            continue;
                        }
                        break;
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 127991760381288UL)
                        {
                            result.Height = reader.ReadUInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a one-entry map holding the CameraMode string and reads it back. Its 11-byte key is
    /// compared in full.
    /// </summary>
    internal sealed class CameraModeInfoWriteFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.CameraModeInfoWrite>
    {
        /// <summary>
        /// This table is byte-identical to ProductInfoFormatter's GetSpan_CameraMode, so both types
        /// use the same key for CameraMode.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_CameraMode() => new byte[12] { 171, 99, 97, 109, 101, 114, 97, 45, 109, 111, 100, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.CameraModeInfoWrite value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_CameraMode());
            // A null CameraMode is written as nil under the key rather than left out, so the map
            // always has exactly one entry.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CameraMode, options);
        }

        /// <summary>
        /// A map with no entries, or one whose only key has some other 11-byte content, returns an
        /// object with CameraMode still at its default.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.CameraModeInfoWrite Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.CameraModeInfoWrite();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 11:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_CameraMode().Slice(1)))
                        {
                            result.CameraMode = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes Brightness and Saturation as two signed integers and reads them back. Both keys are
    /// ten bytes long, so they share one length case and a two-step packed comparison.
    /// </summary>
    internal sealed class ColorPresetFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.ColorPreset>
    {
        /// <summary>
        /// Both tables are 11 bytes, which gives two 10-byte keys that length alone cannot tell
        /// apart.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Brightness() => new byte[11] { 170, 98, 114, 105, 103, 104, 116, 110, 101, 115, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_Saturation() => new byte[11] { 170, 115, 97, 116, 117, 114, 97, 116, 105, 111, 110 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.ColorPreset value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Brightness());
            // Write(int) chooses the shortest encoding: small positive values take one byte, and
            // negative values use the signed forms.
            writer.Write(value.Brightness);
            writer.WriteRaw(GetSpan_Saturation());
            writer.Write(value.Saturation);
        }

        /// <summary>
        /// Ints are read with ReadInt32, which accepts any MessagePack integer that fits in an int
        /// and throws on one outside that range.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.ColorPreset Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.ColorPreset();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 10:
                        // The first GetKey packs the first eight key bytes and moves the span on;
                        // the case constant then picks the candidate key. A second GetKey on the
                        // two remaining bytes confirms it. Both steps must match: a key that
                        // shares the first eight bytes but not the last two breaks out and is
                        // skipped.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 7308907237029278306UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 29555UL)
                                {
                                    // This break leaves only the inner switch. The outer break
                                    // that follows then sends control to reader.Skip, so the
                                    // unmatched value is discarded.
                                    break;
                                }

                                result.Brightness = reader.ReadInt32();
                            
                                continue;
                            case 7598805615505596787UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 28271UL)
                                {
                                    break;
                                }

                                result.Saturation = reader.ReadInt32();
                            
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Wraps one ColorPreset under a single key. The nested map is written and read by whatever
    /// ColorPreset formatter options.Resolver returns, and that nested read takes its own depth
    /// step inside this one.
    /// </summary>
    internal sealed class ColorPresetsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.ColorPresets>
    {
        /// <summary>
        /// A 4-byte table, so a 3-byte key that one packed comparison in case 3 settles.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Cp0() => new byte[4] { 163, 99, 112, 48 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.ColorPresets value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Cp0());
            // A null Cp0 is written as nil and comes back as null through the nested formatter's
            // nil check.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.ColorPreset>().Serialize(ref writer, value.Cp0, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.ColorPresets Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.ColorPresets();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 3:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 3174499UL)
                        {
                            // The nested formatter consumes the entire inner map, so the outer
                            // loop continues at the next key of this map.
                            result.Cp0 = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.ColorPreset>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a timestamp as an unsigned 64-bit integer and a flag as a boolean, and reads them
    /// back. Both keys are longer than eight bytes, so each is compared in full.
    /// </summary>
    internal sealed class FaceBasedExposureStatusFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatus>
    {
        /// <summary>
        /// This table has the same bytes as GetSpan_Timestamp in PredictionsContainerFormatter and
        /// GetSpan_TimeStamp in FramingFormatter. The value type differs, though: an unsigned
        /// integer here, a double in those two.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Timestamp() => new byte[10] { 169, 116, 105, 109, 101, 115, 116, 97, 109, 112 };
        static global::System.ReadOnlySpan<byte> GetSpan_FbeEnabled() => new byte[12] { 171, 102, 98, 101, 45, 101, 110, 97, 98, 108, 101, 100 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatus value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Timestamp());
            // Write(ulong) uses the shortest unsigned encoding, from one byte up to nine.
            writer.Write(value.Timestamp);
            writer.WriteRaw(GetSpan_FbeEnabled());
            writer.Write(value.FbeEnabled);
        }

        public global::Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatus Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.FaceBasedExposureStatus();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 9:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_Timestamp().Slice(1)))
                        {
                            // ReadUInt64 rejects negative integers, and a floating-point value
                            // under this key also makes it throw.
                            result.Timestamp = reader.ReadUInt64();
                        
                            continue;
                        }
                        break;
                    case 11:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_FbeEnabled().Slice(1)))
                        {
                            // This flag must be a true boolean on the wire; other value types end
                            // the read with an exception.
                            result.FbeEnabled = reader.ReadBoolean();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a framing record made of a counter, a flag, a timestamp and a nested FramingBbox, and
    /// reads it back. Depending on key length, it matches with a full byte comparison, with a
    /// packed key plus a last-byte check, or with a plain packed key.
    /// </summary>
    internal sealed class FramingFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.Framing>
    {
        /// <summary>
        /// A 16-byte table gives a 15-byte key, matched in case 15 with SequenceEqual.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_FramingCounter() => new byte[16] { 175, 102, 114, 97, 109, 105, 110, 103, 95, 99, 111, 117, 110, 116, 101, 114 };
        /// <summary>
        /// GetSpan_ShouldPtz and GetSpan_TimeStamp are both 10 bytes, which gives two 9-byte keys
        /// that share case 9.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_ShouldPtz() => new byte[10] { 169, 115, 104, 111, 117, 108, 100, 112, 116, 122 };
        static global::System.ReadOnlySpan<byte> GetSpan_TimeStamp() => new byte[10] { 169, 116, 105, 109, 101, 115, 116, 97, 109, 112 };
        static global::System.ReadOnlySpan<byte> GetSpan_Bbox() => new byte[5] { 164, 98, 98, 111, 120 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.Framing value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Four pairs follow in a fixed order. Readers don't depend on that order, because
            // Deserialize matches by key.
            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_FramingCounter());
            writer.Write(value.FramingCounter);
            writer.WriteRaw(GetSpan_ShouldPtz());
            writer.Write(value.ShouldPtz);
            writer.WriteRaw(GetSpan_TimeStamp());
            // Write(double) always writes the 8-byte float form, so the value keeps full
            // precision.
            writer.Write(value.TimeStamp);
            writer.WriteRaw(GetSpan_Bbox());
            // The nested box goes through the resolver's FramingBbox formatter, which writes nil
            // for a null Bbox.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.FramingBbox>().Serialize(ref writer, value.Bbox, options);
        }

        /// <summary>
        /// Reading the nested Bbox adds one nesting level below this map, and that level counts
        /// toward the security depth limit.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.Framing Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.Framing();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 15:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_FramingCounter().Slice(1)))
                        {
                            result.FramingCounter = reader.ReadUInt32();
                        
                            continue;
                        }
                        break;
                    case 9:
                        // A 9-byte key needs more than one ulong. GetKey takes the first eight
                        // bytes and advances the span, leaving one byte. The case constant picks
                        // the candidate, and then ____key[0] must equal that candidate's last
                        // byte. A key that matches the first eight bytes of one candidate but has
                        // a different ninth byte breaks out and is skipped.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 7881708861846808948UL:
                                if(____key[0] != 112)
                                {
                                    break;
                                }

                                result.TimeStamp = reader.ReadDouble();
                            
                                continue;
                            case 8390316522780715123UL:
                                if(____key[0] != 122)
                                {
                                    break;
                                }

                                // ReadBoolean accepts only true or false. A nil here throws; it
                                // does not leave the default.
                                result.ShouldPtz = reader.ReadBoolean();
                            
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 4:
                        // The 4-byte key fits in one ulong and uses the same constant as
                        // PredictionFormatter's Bbox key, whose table has the same bytes. Here the
                        // value is a FramingBbox with double fields.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 2020565602UL)
                        {
                            result.Bbox = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.FramingBbox>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Mirrors BboxFormatter key for key, with identical tables and constants, but stores X, Y,
    /// Width and Height as doubles.
    /// </summary>
    internal sealed class FramingBboxFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.FramingBbox>
    {
        /// <summary>
        /// The tables of 2, 2, 6 and 7 bytes give keys of 1, 1, 5 and 6 bytes for the length cases
        /// below.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_X() => new byte[2] { 161, 120 };
        static global::System.ReadOnlySpan<byte> GetSpan_Y() => new byte[2] { 161, 121 };
        static global::System.ReadOnlySpan<byte> GetSpan_Width() => new byte[6] { 165, 119, 105, 100, 116, 104 };
        static global::System.ReadOnlySpan<byte> GetSpan_Height() => new byte[7] { 166, 104, 101, 105, 103, 104, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.FramingBbox value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_X());
            // Each coordinate is written as an 8-byte float, whatever its value.
            writer.Write(value.X);
            writer.WriteRaw(GetSpan_Y());
            writer.Write(value.Y);
            writer.WriteRaw(GetSpan_Width());
            writer.Write(value.Width);
            writer.WriteRaw(GetSpan_Height());
            writer.Write(value.Height);
        }

        public global::Obrotec.Device.Client.Usb.Models.FramingBbox Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.FramingBbox();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 1:
                        // X and Y share length 1 and are split by their packed value. An unknown
                        // one-byte key breaks out and is skipped.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 120UL:
                                result.X = reader.ReadDouble();
                                continue;
                            case 121UL:
                                result.Y = reader.ReadDouble();
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 448629336439UL)
                        {
                            // Width and Height have different lengths, 5 and 6, so each needs only
                            // one packed comparison.
                            result.Width = reader.ReadDouble();
                        
                            continue;
                        }
                        break;
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 127991760381288UL)
                        {
                            result.Height = reader.ReadDouble();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a single key whose value is an array of FramingBbox and reads it back. The array
    /// formatter comes from the resolver; this resolver supplies it from slot 0.
    /// </summary>
    internal sealed class GalleryViewFramingsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.GalleryViewFramings>
    {
        /// <summary>
        /// A 7-byte table gives a 6-byte key, matched in case 6 and assigned to Bboxes.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Bboxes() => new byte[7] { 166, 102, 114, 97, 109, 101, 115 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.GalleryViewFramings value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Bboxes());
            // The array formatter writes the element count and then each box as a map, and writes
            // nil when Bboxes is null.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.FramingBbox[]>().Serialize(ref writer, value.Bboxes, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.GalleryViewFramings Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.GalleryViewFramings();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 126879463993958UL)
                        {
                            // The array formatter returns null for nil. Otherwise it returns an
                            // array sized from the array header, reading one FramingBbox per
                            // element, each of which takes its own depth step.
                            result.Bboxes = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.FramingBbox[]>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an error code, a raw byte log and a status string, and reads them back. The log goes
    /// out as a MessagePack binary value written directly, not through the resolver.
    /// </summary>
    internal sealed class GetLogResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.GetLogResponse>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Error() => new byte[6] { 165, 101, 114, 114, 111, 114 };
        static global::System.ReadOnlySpan<byte> GetSpan_Log() => new byte[4] { 163, 108, 111, 103 };
        /// <summary>
        /// This table has the same bytes as HcpWriteResponseFormatter's GetSpan_StatusString and
        /// RunHpkResponseFormatter's GetSpan_Result. All three are matched with the same packed
        /// constant.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_StatusString() => new byte[7] { 166, 115, 116, 114, 105, 110, 103 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.GetLogResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Three pairs follow: Error, Log and StatusString, in that order.
            writer.WriteMapHeader(3);
            writer.WriteRaw(GetSpan_Error());
            writer.Write(value.Error);
            writer.WriteRaw(GetSpan_Log());
            // Log is written as one binary value.
            writer.Write(value.Log);
            writer.WriteRaw(GetSpan_StatusString());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.StatusString, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.GetLogResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.GetLogResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    // The three keys have lengths 3, 6 and 5, so each length case holds one
                    // candidate. A failed comparison breaks out and the value is skipped.
                    case 3:
                        // The test is inverted: a mismatch breaks out here and reaches
                        // reader.Skip, while a match falls through to read Log.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 6778732UL)
                        {
                            break;
                        }

                        // ReadBytes returns the binary value as a byte sequence, or no sequence
                        // for nil. GetArrayFromNullableSequence turns no sequence into null and
                        // anything else into a byte array.
                        result.Log = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                    
                        continue;
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 113723913172083UL)
                        {
                            break;
                        }

                        result.StatusString = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                    
                        continue;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 491496043109UL)
                        {
                            // Error is read as an int here, while GetTimeResponseFormatter reads a
                            // string under the same packed key.
                            result.Error = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an error string and a DateTime, and reads them back. The DateTime goes through the
    /// resolver, so its wire form is whatever the DateTime formatter in options.Resolver writes.
    /// </summary>
    internal sealed class GetTimeResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.GetTimeResponse>
    {
        /// <summary>
        /// This table has the same bytes as the error tables in GetLogResponseFormatter,
        /// RunHpkResponseFormatter, SetTimeResponseFormatter and UpgradeStatusFormatter. Only this
        /// formatter and SetTimeResponseFormatter store a string under that key.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Error() => new byte[6] { 165, 101, 114, 114, 111, 114 };
        /// <summary>
        /// Same bytes as SetTimeRequestFormatter's GetSpan_Time; both formatters match the 4-byte
        /// key with the same packed constant.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Time() => new byte[5] { 164, 116, 105, 109, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.GetTimeResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Error());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Error, options);
            writer.WriteRaw(GetSpan_Time());
            // DateTime is a struct, so there is no null case: a default DateTime is written like
            // any other date. A resolver without a DateTime formatter makes GetFormatterWithVerify
            // throw at this point.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Time, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.GetTimeResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.GetTimeResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    // Error and Time have lengths 5 and 4, so each length case holds one
                    // candidate.
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 491496043109UL)
                        {
                            result.Error = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 4:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 1701669236UL)
                        {
                            result.Time = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a name string and raw file bytes, and reads them back. The file data is written
    /// directly as a binary value, while the name goes through the resolver.
    /// </summary>
    internal sealed class HcpWriteRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.HcpWriteRequest>
    {
        /// <summary>
        /// A 5-byte table gives a 4-byte key, matched by a packed comparison in case 4.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Name() => new byte[5] { 164, 110, 97, 109, 101 };
        /// <summary>
        /// A 10-byte table gives a 9-byte key. That is too long for one packed value, so case 9
        /// compares all nine bytes with SequenceEqual.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_FileData() => new byte[10] { 169, 102, 105, 108, 101, 95, 100, 97, 116, 97 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.HcpWriteRequest value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Name());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            writer.WriteRaw(GetSpan_FileData());
            // The whole array goes into one binary value in the map; nothing here splits it into
            // chunks.
            writer.Write(value.FileData);
        }

        public global::Obrotec.Device.Client.Usb.Models.HcpWriteRequest Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.HcpWriteRequest();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 9:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_FileData().Slice(1)))
                        {
                            // The binary value becomes FileData as a byte array, or null when the
                            // sender wrote nil.
                            result.FileData = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                        
                            continue;
                        }
                        break;
                    case 4:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 1701667182UL)
                        {
                            result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a numeric status and a status string, and reads them back. Both keys are six bytes,
    /// so they share one length case and an inner switch on the packed key.
    /// </summary>
    internal sealed class HcpWriteResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.HcpWriteResponse>
    {
        /// <summary>
        /// Both tables are 7 bytes, so both keys are 6 bytes and both land in case 6.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Status() => new byte[7] { 166, 115, 116, 97, 116, 117, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_StatusString() => new byte[7] { 166, 115, 116, 114, 105, 110, 103 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.HcpWriteResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Status());
            // Status is an int, written in the shortest integer form.
            writer.Write(value.Status);
            writer.WriteRaw(GetSpan_StatusString());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.StatusString, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.HcpWriteResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.HcpWriteResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 6:
                        // One packed comparison covers all six bytes, so the inner switch alone
                        // picks StatusString or Status. Anything else breaks out to Skip.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 113723913172083UL:
                                result.StatusString = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                continue;
                            case 126948300911731UL:
                                result.Status = reader.ReadInt32();
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes one file-name string and reads it back. Its 8-byte key fits exactly into one packed
    /// ulong.
    /// </summary>
    internal sealed class HpkRunRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.HpkRunRequest>
    {
        /// <summary>
        /// A 9-byte table gives an 8-byte key, the longest a single GetKey covers, so case 8 needs
        /// no second step.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Filename() => new byte[9] { 168, 102, 105, 108, 101, 110, 97, 109, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.HpkRunRequest value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Filename());
            // A null Filename is written as nil and read back as null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Filename, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.HpkRunRequest Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.HpkRunRequest();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 8:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 7308604897068083558UL)
                        {
                            result.Filename = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an id, a label, a confidence and a nested Bbox, and reads them back. Every key has
    /// its own length, so each case compares only one candidate.
    /// </summary>
    internal sealed class PredictionFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.Prediction>
    {
        /// <summary>
        /// The tables of 3, 6, 11 and 5 bytes give keys of 2, 5, 10 and 4 bytes, which match cases
        /// 2, 5, 10 and 4 below.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Id() => new byte[3] { 162, 105, 100 };
        static global::System.ReadOnlySpan<byte> GetSpan_Label() => new byte[6] { 165, 108, 97, 98, 101, 108 };
        static global::System.ReadOnlySpan<byte> GetSpan_Confidence() => new byte[11] { 170, 99, 111, 110, 102, 105, 100, 101, 110, 99, 101 };
        static global::System.ReadOnlySpan<byte> GetSpan_Bbox() => new byte[5] { 164, 98, 98, 111, 120 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.Prediction value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Four pairs follow. The nested Bbox counts as one pair however many fields it has.
            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_Id());
            writer.Write(value.Id);
            writer.WriteRaw(GetSpan_Label());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Label, options);
            writer.WriteRaw(GetSpan_Confidence());
            writer.Write(value.Confidence);
            writer.WriteRaw(GetSpan_Bbox());
            // The nested box uses the resolver's Bbox formatter, with unsigned-integer
            // coordinates, not the FramingBbox one.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Bbox>().Serialize(ref writer, value.Bbox, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.Prediction Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.Prediction();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 2:
                        // Id is read with ReadUInt32, so a negative id on the wire throws.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 25705UL)
                        {
                            result.Id = reader.ReadUInt32();
                        
                            continue;
                        }
                        break;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 465557414252UL)
                        {
                            result.Label = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 10:
                        // The 10-byte key is longer than one packed value and has no rival of the
                        // same length, so a straight SequenceEqual is used.
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_Confidence().Slice(1)))
                        {
                            result.Confidence = reader.ReadDouble();
                        
                            continue;
                        }
                        break;
                    case 4:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 2020565602UL)
                        {
                            result.Bbox = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Bbox>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a timestamp, an array of predictions and a frame count, and reads them back. The
    /// array goes through the resolver's Prediction[] formatter, which this resolver supplies from
    /// slot 1 and which reads each element with PredictionFormatter.
    /// </summary>
    internal sealed class PredictionsContainerFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.PredictionsContainer>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Timestamp() => new byte[10] { 169, 116, 105, 109, 101, 115, 116, 97, 109, 112 };
        /// <summary>
        /// GetSpan_Predictions and GetSpan_FrameCount are both 12 bytes, which gives two 11-byte
        /// keys that share case 11.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Predictions() => new byte[12] { 171, 112, 114, 101, 100, 105, 99, 116, 105, 111, 110, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_FrameCount() => new byte[12] { 171, 102, 114, 97, 109, 101, 95, 99, 111, 117, 110, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.PredictionsContainer value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(3);
            writer.WriteRaw(GetSpan_Timestamp());
            // Timestamp is a double here, written as an 8-byte float.
            writer.Write(value.Timestamp);
            writer.WriteRaw(GetSpan_Predictions());
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Prediction[]>().Serialize(ref writer, value.Predictions, options);
            writer.WriteRaw(GetSpan_FrameCount());
            writer.Write(value.FrameCount);
        }

        public global::Obrotec.Device.Client.Usb.Models.PredictionsContainer Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.PredictionsContainer();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 9:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_Timestamp().Slice(1)))
                        {
                            result.Timestamp = reader.ReadDouble();
                        
                            continue;
                        }
                        break;
                    case 11:
                        // The first eight bytes pick the candidate. A second GetKey on the last
                        // three bytes must then match its constant too, so a key that differs only
                        // at the end is skipped.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 7598807775587955312UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 7564911UL)
                                {
                                    break;
                                }

                                // Each element and its Bbox take their own depth steps. Reading
                                // this key therefore adds nesting levels below the container, and
                                // they count toward the security limit.
                                result.Predictions = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Prediction[]>().Deserialize(ref reader, options);
                            
                                continue;
                            case 8026363850135794278UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 7630453UL)
                                {
                                    break;
                                }

                                // FrameCount is a signed int, so a count beyond int's range makes
                                // ReadInt32 throw.
                                result.FrameCount = reader.ReadInt32();
                            
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes twelve product fields, a mix of strings, booleans and three nested maps, and reads
    /// them back. Deserialize groups the keys by byte length: 11, 16, 13, 27, 6, 19, 14, 8 and 5.
    /// It uses packed comparisons where a length is shared or short, and full byte comparison for
    /// long keys that stand alone.
    /// </summary>
    internal sealed class ProductInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.ProductInfo>
    {
        /// <summary>
        /// A table's length minus its header byte gives the key's length. For example,
        /// GetSpan_AppVersion, GetSpan_PtzPresets and GetSpan_CameraMode are all 12 bytes, so their
        /// 11-byte keys all meet in case 11.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_AppVersion() => new byte[12] { 171, 97, 112, 112, 95, 118, 101, 114, 115, 105, 111, 110 };
        static global::System.ReadOnlySpan<byte> GetSpan_AutozoomEnabled() => new byte[17] { 176, 97, 117, 116, 111, 122, 111, 111, 109, 95, 101, 110, 97, 98, 108, 101, 100 };
        static global::System.ReadOnlySpan<byte> GetSpan_AutozoomMode() => new byte[14] { 173, 97, 117, 116, 111, 122, 111, 111, 109, 95, 109, 111, 100, 101 };
        /// <summary>
        /// The longest table, at 28 bytes. Its 27-byte key is the only one of that length.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_FaceBasedExposureEnabled() => new byte[28] { 187, 102, 97, 99, 101, 95, 98, 97, 115, 101, 100, 95, 101, 120, 112, 111, 115, 117, 114, 101, 95, 101, 110, 97, 98, 108, 101, 100 };
        static global::System.ReadOnlySpan<byte> GetSpan_Serial() => new byte[7] { 166, 115, 101, 114, 105, 97, 108 };
        static global::System.ReadOnlySpan<byte> GetSpan_PtzPresets() => new byte[12] { 171, 112, 116, 122, 95, 112, 114, 101, 115, 101, 116, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_ColorPresets() => new byte[14] { 173, 99, 111, 108, 111, 114, 95, 112, 114, 101, 115, 101, 116, 115 };
        /// <summary>
        /// Same bytes as CameraModeInfoWriteFormatter's table, so both types use this key for
        /// CameraMode. Here it is matched by two packed comparisons, there by SequenceEqual, with
        /// the same outcome.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_CameraMode() => new byte[12] { 171, 99, 97, 109, 101, 114, 97, 45, 109, 111, 100, 101 };
        static global::System.ReadOnlySpan<byte> GetSpan_CameraModeFactory() => new byte[20] { 179, 99, 97, 109, 101, 114, 97, 45, 109, 111, 100, 101, 45, 102, 97, 99, 116, 111, 114, 121 };
        static global::System.ReadOnlySpan<byte> GetSpan_CameraVersion() => new byte[15] { 174, 99, 97, 109, 101, 114, 97, 45, 118, 101, 114, 115, 105, 111, 110 };
        /// <summary>
        /// A 9-byte table gives an 8-byte key, covered by one packed comparison in case 8.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_BacFsbl() => new byte[9] { 168, 98, 97, 99, 95, 102, 115, 98, 108 };
        static global::System.ReadOnlySpan<byte> GetSpan_State() => new byte[6] { 165, 115, 116, 97, 116, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.ProductInfo value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // The header count 12 must equal the twelve key-value pairs below, so adding or
            // removing a member means changing both.
            writer.WriteMapHeader(12);
            writer.WriteRaw(GetSpan_AppVersion());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AppVersion, options);
            writer.WriteRaw(GetSpan_AutozoomEnabled());
            writer.Write(value.AutozoomEnabled);
            writer.WriteRaw(GetSpan_AutozoomMode());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AutozoomMode, options);
            writer.WriteRaw(GetSpan_FaceBasedExposureEnabled());
            writer.Write(value.FaceBasedExposureEnabled);
            writer.WriteRaw(GetSpan_Serial());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Serial, options);
            writer.WriteRaw(GetSpan_PtzPresets());
            // PtzPresets, ColorPresets and BacFsbl are written through their own formatters from
            // the resolver, each one as a nested map or as nil.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.PtzPresets>().Serialize(ref writer, value.PtzPresets, options);
            writer.WriteRaw(GetSpan_ColorPresets());
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.ColorPresets>().Serialize(ref writer, value.ColorPresets, options);
            writer.WriteRaw(GetSpan_CameraMode());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CameraMode, options);
            writer.WriteRaw(GetSpan_CameraModeFactory());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CameraModeFactory, options);
            writer.WriteRaw(GetSpan_CameraVersion());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CameraVersion, options);
            writer.WriteRaw(GetSpan_BacFsbl());
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.BacFsbl>().Serialize(ref writer, value.BacFsbl, options);
            writer.WriteRaw(GetSpan_State());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.State, options);
        }

        /// <summary>
        /// Each nested map read here takes its own depth step. A ProductInfo holding PtzPresets
        /// with a Ptz inside goes three levels below the caller's depth.
        /// </summary>
        public global::Obrotec.Device.Client.Usb.Models.ProductInfo Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.ProductInfo();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 11:
                        // Three 11-byte keys. The first eight bytes choose among them, and a
                        // second GetKey checks the last three bytes of the chosen one.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 7867051268041957731UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 6644847UL)
                                {
                                    break;
                                }

                                result.CameraMode = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                            
                                continue;
                            case 8315178113973253232UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 7566437UL)
                                {
                                    break;
                                }

                                result.PtzPresets = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.PtzPresets>().Deserialize(ref reader, options);
                            
                                continue;
                            case 8318823020788478049UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 7237481UL)
                                {
                                    break;
                                }

                                result.AppVersion = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                            
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 16:
                        // A 16-byte key that no other key shares in length, compared in full with
                        // SequenceEqual.
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_AutozoomEnabled().Slice(1)))
                        {
                            result.AutozoomEnabled = reader.ReadBoolean();
                        
                            continue;
                        }
                        break;
                    case 13:
                        // Two 13-byte keys, split by their first eight bytes and confirmed by the
                        // remaining five.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 7885644044195624289UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 435476720991UL)
                                {
                                    break;
                                }

                                result.AutozoomMode = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                            
                                continue;
                            case 8246195862815666019UL:
                                if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 495874044773UL)
                                {
                                    break;
                                }

                                result.ColorPresets = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.ColorPresets>().Deserialize(ref reader, options);
                            
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 27:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_FaceBasedExposureEnabled().Slice(1)))
                        {
                            result.FaceBasedExposureEnabled = reader.ReadBoolean();
                        
                            continue;
                        }
                        break;
                    case 6:
                        // Six bytes fit in one ulong, so one comparison settles the Serial key.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 119165636732275UL)
                        {
                            result.Serial = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 19:
                        // The 19-byte and 14-byte keys each stand alone in their length, so each
                        // needs only SequenceEqual.
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_CameraModeFactory().Slice(1)))
                        {
                            result.CameraModeFactory = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 14:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_CameraVersion().Slice(1)))
                        {
                            result.CameraVersion = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 8:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 7809931587338068322UL)
                        {
                            result.BacFsbl = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.BacFsbl>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 435744240755UL)
                        {
                            result.State = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                // A key whose length matches one of the twelve but whose bytes don't, and any
                // extra key, ends up here with its value skipped.
                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes pan, tilt and zoom as three signed integers and reads them back. Every key fits in
    /// one packed ulong.
    /// </summary>
    internal sealed class PtzFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.Ptz>
    {
        /// <summary>
        /// Tables of 4, 5 and 5 bytes give keys of 3, 4 and 4 bytes, so tilt and zoom share case 4.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Pan() => new byte[4] { 163, 112, 97, 110 };
        static global::System.ReadOnlySpan<byte> GetSpan_Tilt() => new byte[5] { 164, 116, 105, 108, 116 };
        static global::System.ReadOnlySpan<byte> GetSpan_Zoom() => new byte[5] { 164, 122, 111, 111, 109 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.Ptz value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // No resolver is needed, because every value is a primitive int.
            writer.WriteMapHeader(3);
            writer.WriteRaw(GetSpan_Pan());
            writer.Write(value.Pan);
            writer.WriteRaw(GetSpan_Tilt());
            writer.Write(value.Tilt);
            writer.WriteRaw(GetSpan_Zoom());
            writer.Write(value.Zoom);
        }

        public global::Obrotec.Device.Client.Usb.Models.Ptz Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.Ptz();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 3:
                        // The only 3-byte key; a mismatch falls through to Skip.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 7233904UL)
                        {
                            result.Pan = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    case 4:
                        // The inner switch picks Zoom or Tilt by the packed 4-byte key. The order
                        // of the cases has no effect.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 1836019578UL:
                                result.Zoom = reader.ReadInt32();
                                continue;
                            case 1953261940UL:
                                result.Tilt = reader.ReadInt32();
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Wraps one Ptz under a single short key. The nested Ptz map is written and read by the
    /// resolver's Ptz formatter.
    /// </summary>
    internal sealed class PtzPresetsFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.PtzPresets>
    {
        /// <summary>
        /// A 3-byte table gives a 2-byte key, matched in case 2.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_P0() => new byte[3] { 162, 112, 48 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.PtzPresets value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_P0());
            // P0 is the only member written, and ProductInfoFormatter nests this whole map under
            // one of its own keys.
            formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Ptz>().Serialize(ref writer, value.P0, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.PtzPresets Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.PtzPresets();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 2:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 12400UL)
                        {
                            result.P0 = formatterResolver.GetFormatterWithVerify<global::Obrotec.Device.Client.Usb.Models.Ptz>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an integer error code and a result string, and reads them back using packed keys of 5
    /// and 6 bytes.
    /// </summary>
    internal sealed class RunHpkResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.RunHpkResponse>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Error() => new byte[6] { 165, 101, 114, 114, 111, 114 };
        /// <summary>
        /// GetSpan_Result has the same bytes as the status-string tables in GetLogResponseFormatter
        /// and HcpWriteResponseFormatter, so Result shares that key on the wire.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Result() => new byte[7] { 166, 115, 116, 114, 105, 110, 103 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.RunHpkResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Error());
            // Error is written as an int here, not as a string as in the time responses.
            writer.Write(value.Error);
            writer.WriteRaw(GetSpan_Result());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Result, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.RunHpkResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.RunHpkResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 6:
                        // The inverted test breaks out on a mismatch, so control reaches Skip; a
                        // match falls through to read Result.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 113723913172083UL)
                        {
                            break;
                        }

                        result.Result = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                    
                        continue;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 491496043109UL)
                        {
                            result.Error = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes one integer preset number and reads it back. Its 12-byte key is compared in full.
    /// </summary>
    internal sealed class SetColorPresetFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.SetColorPreset>
    {
        /// <summary>
        /// A 13-byte table gives a 12-byte key, matched with SequenceEqual in case 12.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_ColorPreset() => new byte[13] { 172, 99, 111, 108, 111, 114, 95, 112, 114, 101, 115, 101, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.SetColorPreset value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_ColorPreset());
            // The preset is a plain int here, unlike the ColorPreset map type held inside
            // ColorPresets.
            writer.Write(value.ColorPreset);
        }

        public global::Obrotec.Device.Client.Usb.Models.SetColorPreset Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.SetColorPreset();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 12:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_ColorPreset().Slice(1)))
                        {
                            result.ColorPreset = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes one integer preset and reads it back through a single packed 6-byte key.
    /// </summary>
    internal sealed class SetPresetFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.SetPreset>
    {
        /// <summary>
        /// A 7-byte table gives a 6-byte key.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Preset() => new byte[7] { 166, 112, 114, 101, 115, 101, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.SetPreset value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Preset());
            writer.Write(value.Preset);
        }

        public global::Obrotec.Device.Client.Usb.Models.SetPreset Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.SetPreset();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 6:
                        // Only a key with exactly this packed value sets Preset. Any other key
                        // leaves Preset at its default and has its value skipped.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 127979076547184UL)
                        {
                            result.Preset = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes an integer error count and a message string, and reads them back through packed keys
    /// of 6 and 7 bytes.
    /// </summary>
    internal sealed class SetPtzResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.SetPtzResponse>
    {
        /// <summary>
        /// Tables of 7 and 8 bytes give keys of 6 and 7 bytes, one for each length case.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Errors() => new byte[7] { 166, 101, 114, 114, 111, 114, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_Message() => new byte[8] { 167, 109, 101, 115, 115, 97, 103, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.SetPtzResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Errors());
            writer.Write(value.Errors);
            writer.WriteRaw(GetSpan_Message());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Message, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.SetPtzResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.SetPtzResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 7:
                        // A 7-byte key still fits in one ulong, so one comparison decides Message.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 28542640894207341UL)
                        {
                            break;
                        }

                        result.Message = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                    
                        continue;
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 126935333237349UL)
                        {
                            result.Errors = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a single DateTime through the resolver and reads it back. The key bytes and the
    /// packed constant match GetTimeResponseFormatter's time key.
    /// </summary>
    internal sealed class SetTimeRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.SetTimeRequest>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Time() => new byte[5] { 164, 116, 105, 109, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.SetTimeRequest value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(1);
            writer.WriteRaw(GetSpan_Time());
            // If options.Resolver has no DateTime formatter, GetFormatterWithVerify throws after
            // the header and key have been written.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Time, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.SetTimeRequest Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.SetTimeRequest();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 4:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 1701669236UL)
                        {
                            result.Time = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes two strings, Error and Success, and reads them back. Success is a string, not a
    /// boolean, and a null one round-trips as nil.
    /// </summary>
    internal sealed class SetTimeResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.SetTimeResponse>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Error() => new byte[6] { 165, 101, 114, 114, 111, 114 };
        /// <summary>
        /// An 8-byte table gives a 7-byte key, matched by one packed comparison in case 7.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Success() => new byte[8] { 167, 115, 117, 99, 99, 101, 115, 115 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.SetTimeResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_Error());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Error, options);
            writer.WriteRaw(GetSpan_Success());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Success, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.SetTimeResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.SetTimeResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 7:
                        // A mismatch breaks out to Skip; a match reads Success through the string
                        // formatter.
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) != 32496501618079091UL)
                        {
                            break;
                        }

                        result.Success = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                    
                        continue;
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 491496043109UL)
                        {
                            result.Error = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a stream name, an active flag and two integer resolutions, and reads them back. The
    /// name's 11-byte key is compared in full, and the others by packed keys.
    /// </summary>
    internal sealed class StreamStatusFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.StreamStatus>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_StreamName() => new byte[12] { 171, 115, 116, 114, 101, 97, 109, 95, 110, 97, 109, 101 };
        static global::System.ReadOnlySpan<byte> GetSpan_Active() => new byte[7] { 166, 97, 99, 116, 105, 118, 101 };
        /// <summary>
        /// GetSpan_ResX and GetSpan_ResY are both 5 bytes, which gives two 4-byte keys. They share
        /// case 4 and are split by the inner switch.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_ResX() => new byte[5] { 164, 114, 101, 115, 120 };
        static global::System.ReadOnlySpan<byte> GetSpan_ResY() => new byte[5] { 164, 114, 101, 115, 121 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.StreamStatus value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Four pairs follow, in the order StreamName, Active, ResX, ResY.
            writer.WriteMapHeader(4);
            writer.WriteRaw(GetSpan_StreamName());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.StreamName, options);
            writer.WriteRaw(GetSpan_Active());
            writer.Write(value.Active);
            writer.WriteRaw(GetSpan_ResX());
            writer.Write(value.ResX);
            writer.WriteRaw(GetSpan_ResY());
            writer.Write(value.ResY);
        }

        public global::Obrotec.Device.Client.Usb.Models.StreamStatus Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.StreamStatus();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 11:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_StreamName().Slice(1)))
                        {
                            result.StreamName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 6:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 111559249781601UL)
                        {
                            // Because of ReadBoolean, a sender that uses 0 or 1 instead of a
                            // boolean makes this read throw.
                            result.Active = reader.ReadBoolean();
                        
                            continue;
                        }
                        break;
                    case 4:
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 2020828530UL:
                                result.ResX = reader.ReadInt32();
                                continue;
                            case 2037605746UL:
                                result.ResY = reader.ReadInt32();
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a method-name string and a payload as binary, and reads them back. The payload bytes
    /// are passed through without being interpreted here.
    /// </summary>
    internal sealed class TunneledGrpcRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.TunneledGrpcRequest>
    {
        /// <summary>
        /// A 16-byte table gives a 15-byte key, compared in full in case 15.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_RpcMethodName() => new byte[16] { 175, 114, 112, 99, 95, 109, 101, 116, 104, 111, 100, 95, 110, 97, 109, 101 };
        /// <summary>
        /// An 8-byte table gives a 7-byte key that fills one packed value; a match is assigned to
        /// Payload.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Payload() => new byte[8] { 167, 114, 101, 113, 117, 101, 115, 116 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.TunneledGrpcRequest value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(2);
            writer.WriteRaw(GetSpan_RpcMethodName());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.RpcMethodName, options);
            writer.WriteRaw(GetSpan_Payload());
            // Payload goes out as one binary value written directly by the writer.
            writer.Write(value.Payload);
        }

        public global::Obrotec.Device.Client.Usb.Models.TunneledGrpcRequest Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.TunneledGrpcRequest();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 15:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_RpcMethodName().Slice(1)))
                        {
                            result.RpcMethodName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 7:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 32777976897693042UL)
                        {
                            // The binary value becomes Payload as a byte array, or null for nil.
                            result.Payload = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes a binary payload, an integer status code and an error-message string, and reads them
    /// back. The keys are 8, 11 and 20 bytes, and each has its own length case.
    /// </summary>
    internal sealed class TunneledGrpcResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.TunneledGrpcResponse>
    {
        /// <summary>
        /// A 9-byte table gives an 8-byte key that fits one packed comparison.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_Payload() => new byte[9] { 168, 114, 101, 115, 112, 111, 110, 115, 101 };
        static global::System.ReadOnlySpan<byte> GetSpan_StatusCode() => new byte[12] { 171, 115, 116, 97, 116, 117, 115, 95, 99, 111, 100, 101 };
        /// <summary>
        /// A 21-byte table gives a 20-byte key, the longest in this formatter, compared with
        /// SequenceEqual.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_StatusErrorMessage() => new byte[21] { 180, 115, 116, 97, 116, 117, 115, 95, 101, 114, 114, 111, 114, 95, 109, 101, 115, 115, 97, 103, 101 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.TunneledGrpcResponse value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            writer.WriteMapHeader(3);
            writer.WriteRaw(GetSpan_Payload());
            writer.Write(value.Payload);
            writer.WriteRaw(GetSpan_StatusCode());
            // StatusCode is written as a plain int in its shortest form.
            writer.Write(value.StatusCode);
            writer.WriteRaw(GetSpan_StatusErrorMessage());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.StatusErrorMessage, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.TunneledGrpcResponse Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.TunneledGrpcResponse();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 8:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 7310308045059482994UL)
                        {
                            // Like the request's payload, the binary value is turned into an
                            // array, or null when nil was sent.
                            result.Payload = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                        
                            continue;
                        }
                        break;
                    case 11:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_StatusCode().Slice(1)))
                        {
                            result.StatusCode = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    case 20:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_StatusErrorMessage().Slice(1)))
                        {
                            result.StatusErrorMessage = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }

    /// <summary>
    /// Writes seven status fields, including two nullable doubles, and reads them back. Offset and
    /// RebootNeeded share case 6; every other key has a length of its own.
    /// </summary>
    internal sealed class UpgradeStatusFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Client.Usb.Models.UpgradeStatus>
    {
        static global::System.ReadOnlySpan<byte> GetSpan_Error() => new byte[6] { 165, 101, 114, 114, 111, 114 };
        static global::System.ReadOnlySpan<byte> GetSpan_ErrorCount() => new byte[12] { 171, 101, 114, 114, 111, 114, 95, 99, 111, 117, 110, 116 };
        static global::System.ReadOnlySpan<byte> GetSpan_Operation() => new byte[10] { 169, 111, 112, 101, 114, 97, 116, 105, 111, 110 };
        static global::System.ReadOnlySpan<byte> GetSpan_Offset() => new byte[7] { 166, 111, 102, 102, 115, 101, 116 };
        /// <summary>
        /// GetSpan_RebootNeeded is 7 bytes, like GetSpan_Offset, so both keys are 6 bytes and meet
        /// in case 6.
        /// </summary>
        static global::System.ReadOnlySpan<byte> GetSpan_RebootNeeded() => new byte[7] { 166, 114, 101, 98, 111, 111, 116 };
        static global::System.ReadOnlySpan<byte> GetSpan_TotalPoints() => new byte[13] { 172, 116, 111, 116, 97, 108, 95, 112, 111, 105, 110, 116, 115 };
        static global::System.ReadOnlySpan<byte> GetSpan_ElapsedPoints() => new byte[15] { 174, 101, 108, 97, 112, 115, 101, 100, 95, 112, 111, 105, 110, 116, 115 };

        public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Client.Usb.Models.UpgradeStatus value, MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            IFormatterResolver formatterResolver = options.Resolver;
            // Seven pairs follow, matching the seven tables above.
            writer.WriteMapHeader(7);
            writer.WriteRaw(GetSpan_Error());
            writer.Write(value.Error);
            writer.WriteRaw(GetSpan_ErrorCount());
            writer.Write(value.ErrorCount);
            writer.WriteRaw(GetSpan_Operation());
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Operation, options);
            writer.WriteRaw(GetSpan_Offset());
            writer.Write(value.Offset);
            writer.WriteRaw(GetSpan_RebootNeeded());
            writer.Write(value.RebootNeeded);
            writer.WriteRaw(GetSpan_TotalPoints());
            // Nullable<double> goes through the resolver. A TotalPoints with no value is written
            // as nil, and one with a value is written as a double.
            formatterResolver.GetFormatterWithVerify<global::System.Nullable<double>>().Serialize(ref writer, value.TotalPoints, options);
            writer.WriteRaw(GetSpan_ElapsedPoints());
            formatterResolver.GetFormatterWithVerify<global::System.Nullable<double>>().Serialize(ref writer, value.ElapsedPoints, options);
        }

        public global::Obrotec.Device.Client.Usb.Models.UpgradeStatus Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            IFormatterResolver formatterResolver = options.Resolver;
            var length = reader.ReadMapHeader();
            var result = new global::Obrotec.Device.Client.Usb.Models.UpgradeStatus();
            
            for (int i = 0; i < length; i++)
            {
                var ____key = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);

                switch (____key.Length)
                {
                    case 5:
                        if(global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key) == 491496043109UL)
                        {
                            result.Error = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    case 11:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_ErrorCount().Slice(1)))
                        {
                            result.ErrorCount = reader.ReadInt32();
                        
                            continue;
                        }
                        break;
                    case 9:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_Operation().Slice(1)))
                        {
                            result.Operation = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 6:
                        // One packed comparison covers all six bytes, so the inner switch alone
                        // chooses Offset or RebootNeeded.
                        switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref ____key))
                        {
                            case 127979076609647UL:
                                result.Offset = reader.ReadInt32();
                                continue;
                            case 128021958911346UL:
                                result.RebootNeeded = reader.ReadBoolean();
                                continue;
                            default:
                                break;
                        }
                        break;
                    case 12:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_TotalPoints().Slice(1)))
                        {
                            // The nullable formatter gives null for nil, so a missing value
                            // round-trips as null, not as 0.
                            result.TotalPoints = formatterResolver.GetFormatterWithVerify<global::System.Nullable<double>>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    case 14:
                        if(global::System.MemoryExtensions.SequenceEqual<byte>(____key, GetSpan_ElapsedPoints().Slice(1)))
                        {
                            result.ElapsedPoints = formatterResolver.GetFormatterWithVerify<global::System.Nullable<double>>().Deserialize(ref reader, options);
                        
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                // Keys that match by length but not by content, and keys that are unknown, both
                // end here.
                reader.Skip();
            }

            reader.Depth--;
            return result;
        }
    }


}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 219
#pragma warning restore 162
