#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

using System;
using MessagePack;

namespace MessagePack
{
    using System;
    using System.Buffers;
    using MessagePack;

    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// This is the only instance; the private constructor blocks any others.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        private GeneratedMessagePackResolver()
        {

        }

        /// <summary>
        /// After the first call for a given T this is just a static field read, because each closed
        /// FormatterCache&lt;T&gt; is a separate class.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        private static class FormatterCache<T>
        {
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            /// <summary>
            /// The runtime runs this once per T, before first use and without races between
            /// threads.
            /// </summary>
            static FormatterCache()
            {
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                // For unsupported types Formatter stays null.
                if (f != null)
                {
                    // The cast cannot fail for the two table entries, since each index creates the
                    // formatter for exactly that type.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }

        private static class GeneratedMessagePackResolverGetFormatterHelper
        {
            /// <summary>
            /// Maps each supported model type to the index switched on in GetFormatter; a new model
            /// needs both an entry here and a case there.
            /// </summary>
            private static readonly global::System.Collections.Generic.Dictionary<global::System.Type, int> closedTypeLookup = new global::System.Collections.Generic.Dictionary<global::System.Type, int>(2)
            {
                { typeof(global::Obrotec.Device.Discovery.IP.Models.DiscoRequest), 0 },
                { typeof(global::Obrotec.Device.Discovery.IP.Models.DiscoResponse), 1 },
            };

            /// <summary>
            /// Returns a new formatter, or null for unknown types. It is only called from the
            /// FormatterCache initializer, so it runs at most once per type.
            /// </summary>
            internal static object GetFormatter(global::System.Type t)
            {
                if (closedTypeLookup.TryGetValue(t, out int closedKey))
                {
                    switch (closedKey)
                    {
                        case 0: return new Obrotec.Device.Discovery.IP.Models.DiscoRequestFormatter();
                        case 1: return new Obrotec.Device.Discovery.IP.Models.DiscoResponseFormatter();
                        // Cannot be reached with the two indices in the table, but it keeps the
                        // switch total.
                        default: return null;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// These nested classes mirror the model namespace, so the formatters live at a path
        /// parallel to their models inside this resolver.
        /// </summary>
        internal class Obrotec {
            internal class Device {
                internal class Discovery {
                    internal class IP {
                        internal class Models {

                            /// <summary>
                            /// Each key span holds its field name already in MessagePack string
                            /// form, so WriteRaw emits a key without encoding it on every call.
                            /// </summary>
                            internal sealed class DiscoRequestFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Discovery.IP.Models.DiscoRequest>
                            {
                                // protocol
                                private static global::System.ReadOnlySpan<byte> GetSpan_Protocol() => new byte[] { 168, 112, 114, 111, 116, 111, 99, 111, 108 };
                                // port
                                private static global::System.ReadOnlySpan<byte> GetSpan_Port() => new byte[] { 164, 112, 111, 114, 116 };
                                // serial
                                private static global::System.ReadOnlySpan<byte> GetSpan_Serial() => new byte[] { 166, 115, 101, 114, 105, 97, 108 };
    
                                public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Discovery.IP.Models.DiscoRequest value, global::MessagePack.MessagePackSerializerOptions options)
                                {
                                    // A null request is written as nil, which Deserialize turns
                                    // back into null.
                                    if (value == null)
                                    {
                                        writer.WriteNil();
                                        return;
                                    }
    
                                    // The resolver is taken from the options, so strings use
                                    // whichever string formatter the caller's options supply.
                                    IFormatterResolver formatterResolver = options.Resolver;
                                    // The count must equal the three pairs written below. Adding a
                                    // field means changing both, or readers will misparse whatever
                                    // follows.
                                    writer.WriteMapHeader(3);
                                    writer.WriteRaw(GetSpan_Protocol());
                                    writer.Write(value.Protocol);
                                    writer.WriteRaw(GetSpan_Port());
                                    // Written with the narrowest integer encoding; Deserialize
                                    // reads it back as UInt16.
                                    writer.Write(value.Port);
                                    writer.WriteRaw(GetSpan_Serial());
                                    // Goes through the string formatter, so a null Serial is
                                    // written as nil.
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Serial, options);
                                }
    
                                public global::Obrotec.Device.Discovery.IP.Models.DiscoRequest Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                                {
                                    // Missing keys keep the defaults of a new DiscoRequest, and a
                                    // duplicated key leaves the value that was read last.
                                    if (reader.TryReadNil())
                                    {
                                        return null;
                                    }
    
                                    // DepthStep raises the nesting depth and fails once it passes
                                    // the limit in the options' security settings; the Depth
                                    // decrement before returning undoes it.
                                    options.Security.DepthStep(ref reader);
                                    IFormatterResolver formatterResolver = options.Resolver;
                                    // ReadMapHeader fails if the value is not a map, so a request
                                    // sent as an array cannot be read.
                                    var length = reader.ReadMapHeader();
                                    var ____result = new global::Obrotec.Device.Discovery.IP.Models.DiscoRequest();
                                
                                    // The loop runs once for each pair the header announced,
                                    // whatever keys those pairs carry.
                                    for (int i = 0; i < length; i++)
                                    {
                                        // Keys are compared as raw bytes: first by length to cut
                                        // the candidates, then by a packed integer of those bytes.
                                        var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                                        switch (stringKey.Length)
                                        {
                                            case 8:
                                                // The integer stands for the whole key, so a
                                                // same-length key that differs falls through to the
                                                // skip below.
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 7813573208857080432UL)
                                                {
                                                    ____result.Protocol = reader.ReadInt32();
                                                    // continue bypasses reader.Skip because the read
                                                    // above has already consumed the value.
                                                    continue;
                                                }
                                                break;
                                            case 4:
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 1953656688UL)
                                                {
                                                    // A value that does not fit in 16 bits makes this
                                                    // read throw.
                                                    ____result.Port = reader.ReadUInt16();
                                                    continue;
                                                }
                                                break;
                                            case 6:
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 119165636732275UL)
                                                {
                                                    // A nil serial comes back as null.
                                                    ____result.Serial = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                    continue;
                                                }
                                                break;
                                        }

                                        // Any unmatched key, such as a three-byte key that no case
                                        // lists, has its value skipped, so extra fields from a
                                        // sender are ignored.
                                        reader.Skip();
                                    }
    
                                    reader.Depth--;
                                    return ____result;
                                }
                            }
                        
                            /// <summary>
                            /// The key spans work as in DiscoRequestFormatter. This formatter
                            /// covers ten fields, and every field except Protocol passes through a
                            /// resolver formatter, so nulls round-trip as nil.
                            /// </summary>
                            internal sealed class DiscoResponseFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::Obrotec.Device.Discovery.IP.Models.DiscoResponse>
                            {
                                // protocol
                                private static global::System.ReadOnlySpan<byte> GetSpan_Protocol() => new byte[] { 168, 112, 114, 111, 116, 111, 99, 111, 108 };
                                // type
                                private static global::System.ReadOnlySpan<byte> GetSpan_Type() => new byte[] { 164, 116, 121, 112, 101 };
                                // version
                                private static global::System.ReadOnlySpan<byte> GetSpan_Version() => new byte[] { 167, 118, 101, 114, 115, 105, 111, 110 };
                                // serial
                                private static global::System.ReadOnlySpan<byte> GetSpan_Serial() => new byte[] { 166, 115, 101, 114, 105, 97, 108 };
                                // ipv4
                                private static global::System.ReadOnlySpan<byte> GetSpan_IPv4() => new byte[] { 164, 105, 112, 118, 52 };
                                // ipv6
                                private static global::System.ReadOnlySpan<byte> GetSpan_IPv6() => new byte[] { 164, 105, 112, 118, 54 };
                                // slot
                                private static global::System.ReadOnlySpan<byte> GetSpan_Slot() => new byte[] { 164, 115, 108, 111, 116 };
                                // state
                                private static global::System.ReadOnlySpan<byte> GetSpan_State() => new byte[] { 165, 115, 116, 97, 116, 101 };
                                // user_id
                                private static global::System.ReadOnlySpan<byte> GetSpan_UserId() => new byte[] { 167, 117, 115, 101, 114, 95, 105, 100 };
                                // mode
                                private static global::System.ReadOnlySpan<byte> GetSpan_Mode() => new byte[] { 164, 109, 111, 100, 101 };
    
                                public void Serialize(ref MessagePackWriter writer, global::Obrotec.Device.Discovery.IP.Models.DiscoResponse value, global::MessagePack.MessagePackSerializerOptions options)
                                {
                                    if (value == null)
                                    {
                                        writer.WriteNil();
                                        return;
                                    }
    
                                    IFormatterResolver formatterResolver = options.Resolver;
                                    // The count must match the ten pairs that follow; Deserialize
                                    // on the other side reads exactly this many keys before
                                    // returning.
                                    writer.WriteMapHeader(10);
                                    writer.WriteRaw(GetSpan_Protocol());
                                    // Protocol is written directly as an int, so it can never be
                                    // nil.
                                    writer.Write(value.Protocol);
                                    writer.WriteRaw(GetSpan_Type());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
                                    writer.WriteRaw(GetSpan_Version());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Version, options);
                                    writer.WriteRaw(GetSpan_Serial());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Serial, options);
                                    writer.WriteRaw(GetSpan_IPv4());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.IPv4, options);
                                    writer.WriteRaw(GetSpan_IPv6());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.IPv6, options);
                                    writer.WriteRaw(GetSpan_Slot());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Slot, options);
                                    writer.WriteRaw(GetSpan_State());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.State, options);
                                    writer.WriteRaw(GetSpan_UserId());
                                    formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.UserId, options);
                                    writer.WriteRaw(GetSpan_Mode());
                                    // Mode uses the int? formatter, so a missing mode is written
                                    // as nil rather than as a number.
                                    formatterResolver.GetFormatterWithVerify<int?>().Serialize(ref writer, value.Mode, options);
                                }
    
                                public global::Obrotec.Device.Discovery.IP.Models.DiscoResponse Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                                {
                                    // As with requests, nil gives null, and absent keys keep the
                                    // new object's defaults.
                                    if (reader.TryReadNil())
                                    {
                                        return null;
                                    }
    
                                    // Depth accounting works as in the request formatter; a
                                    // response nested too deeply fails here.
                                    options.Security.DepthStep(ref reader);
                                    IFormatterResolver formatterResolver = options.Resolver;
                                    var length = reader.ReadMapHeader();
                                    // For example, a map with serial before protocol still fills
                                    // both fields, because each pair is matched by its key, not by
                                    // its position.
                                    var ____result = new global::Obrotec.Device.Discovery.IP.Models.DiscoResponse();
                                
                                    for (int i = 0; i < length; i++)
                                    {
                                        var stringKey = global::MessagePack.Internal.CodeGenHelpers.ReadStringSpan(ref reader);
                                        // Five keys share a length of four and two share a length
                                        // of seven, so those lengths need an inner switch on the
                                        // packed integer.
                                        switch (stringKey.Length)
                                        {
                                            case 8:
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 7813573208857080432UL)
                                                {
                                                    // ReadInt32 accepts any MessagePack integer that
                                                    // fits in 32 bits, so the sender's compact encoding
                                                    // reads back here.
                                                    ____result.Protocol = reader.ReadInt32();
                                                    continue;
                                                }
                                                break;
                                            case 4:
                                                switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey))
                                                {
                                                    case 880177257UL:
                                                        ____result.IPv4 = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                    case 913731689UL:
                                                        ____result.IPv6 = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                    case 1953459315UL:
                                                        ____result.Slot = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                    case 1701080941UL:
                                                        // Nil deserializes to a null Mode rather than to
                                                        // zero.
                                                        ____result.Mode = formatterResolver.GetFormatterWithVerify<int?>().Deserialize(ref reader, options);
                                                        continue;
                                                    case 1701869940UL:
                                                        ____result.Type = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                }
                                                // A four-byte key matching none of the five values
                                                // falls through to the skip.
                                                break;
                                            case 7:
                                                switch (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey))
                                                {
                                                    // Version and UserId both have seven-byte keys; any
                                                    // other seven-byte key is skipped.
                                                    case 31084746137298294UL:
                                                        ____result.Version = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                    case 28263356333126517UL:
                                                        ____result.UserId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                        continue;
                                                }
                                                break;
                                            case 6:
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 119165636732275UL)
                                                {
                                                    ____result.Serial = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                    continue;
                                                }
                                                break;
                                            case 5:
                                                // State is the only five-byte key.
                                                if (global::MessagePack.Internal.AutomataKeyGen.GetKey(ref stringKey) == 435744240755UL)
                                                {
                                                    ____result.State = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                                    continue;
                                                }
                                                break;
                                        }

                                        // Skipping keeps the reader aligned on the next key, even
                                        // when the value is a nested map or array.
                                        reader.Skip();
                                    }
    
                                    // Undoes the DepthStep taken on entry, so the depth counter
                                    // stays balanced for the enclosing value.
                                    reader.Depth--;
                                    return ____result;
                                }
                            }
                        
                        }
    
                    }
    
                }
    
            }
    
        }
    }

}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 618
#pragma warning restore 612
