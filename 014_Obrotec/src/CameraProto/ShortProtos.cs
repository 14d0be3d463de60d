/*
 * Three protobuf message types live here. PlazaConfig holds three unsigned counts, one float and
 * an optional nested ClusterConfig, while ClusterConfig and FocusArea each hold three floats. For
 * writing, CalculateSize reports the encoded length and WriteTo hands the message to the stream,
 * which calls back into InternalWriteTo. For reading, MergeFrom(CodedInputStream) or Parser feeds
 * bytes through InternalMergeFrom. Fields equal to zero count as unset, so they are neither
 * written nor merged, and any tag a type does not recognise is kept in _unknownFields and written
 * back out. PlazaConfig reaches ClusterConfig through its clone, equality, hash, size, write and
 * merge paths.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

#pragma warning disable 8981

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {

  #region Messages

  /// <summary>
  /// Message with four scalar fields (numbers 1 to 4) and one nested ClusterConfig (number 5). A
  /// null ClusterConfig means that field is absent, whereas for the scalars a value of zero stands
  /// for absent.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class PlazaConfig : pb::IMessage<PlazaConfig>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory yields an empty PlazaConfig that parsing then fills through
    /// InternalMergeFrom, so each parse starts from all-zero fields and a null ClusterConfig.
    /// </summary>
    private static readonly pb::MessageParser<PlazaConfig> _parser = new pb::MessageParser<PlazaConfig>(() => new PlazaConfig());
    /// <summary>
    /// Holds fields read from the wire whose tag matched no case below. It stays null until the
    /// first such field, and is written after the known fields so that fields not known here
    /// survive a parse followed by a re-encode.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    private uint initHitStreak_;
    private float stateChangeTimeThreshold_;
    private uint stateChangeThreshold_;
    private uint majorChangesThreshold_;
    /// <summary>
    /// Null until set, parsed or merged; internal code checks clusterConfig_ for null before use,
    /// while the public property can hand back null.
    /// </summary>
    private global::Obrotec.CameraProto.ClusterConfig clusterConfig_;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<PlazaConfig> Parser => _parser;

    /// <summary>
    /// Position 77 in the reflection descriptor's message list; the index must match where
    /// PlazaConfig sits in that list, since a mismatch would pair this class with another message's
    /// field layout.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor => ObrotecReflection.Descriptor.MessageTypes[77];

    /// <summary>
    /// Explicit interface member so callers holding only an IMessage still reach the static
    /// descriptor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Constructors
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PlazaConfig() {
    }

    /// <summary>
    /// Copy constructor behind Clone: scalars are copied by value, the nested message is cloned and
    /// unknown fields go through UnknownFieldSet.Clone, so changing the copy leaves the source
    /// untouched.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PlazaConfig(PlazaConfig other) : this() {
      initHitStreak_ = other.initHitStreak_;
      stateChangeTimeThreshold_ = other.stateChangeTimeThreshold_;
      stateChangeThreshold_ = other.stateChangeThreshold_;
      majorChangesThreshold_ = other.majorChangesThreshold_;
      // Cloning instead of sharing the reference keeps a later edit to the copy's ClusterConfig
      // from showing up in the source; a null stays null.
      clusterConfig_ = other.clusterConfig_ != null ? other.clusterConfig_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PlazaConfig Clone() {
      // Goes through the copy constructor, so the nested ClusterConfig is deep-copied as well.
      return new PlazaConfig(this);
    }

    /// <summary>
    /// Setters for this and the other uint fields take any value; writing 0 makes the field count
    /// as unset, so InternalWriteTo, CalculateSize and MergeFrom all skip it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint InitHitStreak {
      get { return initHitStreak_; }
      set {
        initHitStreak_ = value;
      }
    }

    /// <summary>
    /// Any float is stored, including NaN and negative zero; -0.0 compares equal to 0F, so it is
    /// not written and reads back as +0 after a round trip.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float StateChangeTimeThreshold {
      get { return stateChangeTimeThreshold_; }
      set {
        stateChangeTimeThreshold_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint StateChangeThreshold {
      get { return stateChangeThreshold_; }
      set {
        stateChangeThreshold_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public uint MajorChangesThreshold {
      get { return majorChangesThreshold_; }
      set {
        majorChangesThreshold_ = value;
      }
    }

    /// <summary>
    /// Setting null removes field 5 from the output; the setter keeps the given instance itself, so
    /// later edits made through that reference are seen here too.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Obrotec.CameraProto.ClusterConfig ClusterConfig {
      get { return clusterConfig_; }
      set {
        clusterConfig_ = value;
      }
    }

    /// <summary>
    /// Routes to the typed overload; an argument that is not a PlazaConfig becomes null there and
    /// so yields false.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as PlazaConfig);
    }

    /// <summary>
    /// Reference checks come first, then each scalar, the nested message through its own Equals,
    /// and finally the unknown fields, so two messages differing only in unrecognised wire data are
    /// unequal.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(PlazaConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (InitHitStreak != other.InitHitStreak) return false;
      // Floats are compared by bit pattern, so two NaNs with the same bits count as equal while
      // 0.0 and -0.0 do not, unlike the == operator.
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(StateChangeTimeThreshold, other.StateChangeTimeThreshold)) return false;
      if (StateChangeThreshold != other.StateChangeThreshold) return false;
      if (MajorChangesThreshold != other.MajorChangesThreshold) return false;
      // object.Equals treats two nulls as equal and a null against a non-null as unequal before it
      // ever calls ClusterConfig.Equals.
      if (!object.Equals(ClusterConfig, other.ClusterConfig)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs in the hash of each non-zero field, so fields at zero add nothing.
    /// Example: with only InitHitStreak = 5 set and no unknown fields, the hash is 1 ^ 5 = 4.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (InitHitStreak != 0) hash ^= InitHitStreak.GetHashCode();
      if (StateChangeTimeThreshold != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(StateChangeTimeThreshold);
      if (StateChangeThreshold != 0) hash ^= StateChangeThreshold.GetHashCode();
      if (MajorChangesThreshold != 0) hash ^= MajorChangesThreshold.GetHashCode();
      if (clusterConfig_ != null) hash ^= ClusterConfig.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as JSON text for debugging; the DebuggerDisplay attribute on the class
      // shows this same string.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Public entry for writing; the stream calls back into InternalWriteTo with a WriteContext, so
    /// the field layout is defined in one place.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Writes present fields in field-number order, each as a tag and then its value, where a tag
    /// is the field number shifted left by three, OR the wire type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (InitHitStreak != 0) {
        // Tag 8 is field 1 with wire type 0 (varint): 1 << 3 | 0 = 8.
        output.WriteRawTag(8);
        output.WriteUInt32(InitHitStreak);
      }
      if (StateChangeTimeThreshold != 0F) {
        // Tag 21 is field 2 with wire type 5, a fixed four-byte value: 2 << 3 | 5 = 21.
        output.WriteRawTag(21);
        output.WriteFloat(StateChangeTimeThreshold);
      }
      if (StateChangeThreshold != 0) {
        // Tag 24 = 3 << 3 | 0, field 3 as a varint.
        output.WriteRawTag(24);
        output.WriteUInt32(StateChangeThreshold);
      }
      if (MajorChangesThreshold != 0) {
        // Tag 32 = 4 << 3 | 0, field 4 as a varint.
        output.WriteRawTag(32);
        output.WriteUInt32(MajorChangesThreshold);
      }
      if (clusterConfig_ != null) {
        // Tag 42 = 5 << 3 | 2, a length-delimited field; WriteMessage emits the nested message's
        // length and then its bytes.
        output.WriteRawTag(42);
        output.WriteMessage(ClusterConfig);
      }
      // Unknown fields go last, after every known field.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Must agree byte for byte with InternalWriteTo: each present field costs one tag byte plus
    /// its value. Example: InitHitStreak = 300 needs a two-byte varint, giving 1 + 2 = 3, and
    /// setting StateChangeTimeThreshold = 1.5 adds 1 + 4, for 8 in total.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (InitHitStreak != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(InitHitStreak);
      }
      if (StateChangeTimeThreshold != 0F) {
        // A float always takes four bytes on the wire whatever its value, so no size helper is
        // needed.
        size += 1 + 4;
      }
      if (StateChangeThreshold != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(StateChangeThreshold);
      }
      if (MajorChangesThreshold != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(MajorChangesThreshold);
      }
      if (clusterConfig_ != null) {
        // ComputeMessageSize counts the length prefix as well as the nested message body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ClusterConfig);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Copies only the other message's non-zero fields, so a zero there can never clear a value
    /// here; a null argument leaves this message unchanged.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(PlazaConfig other) {
      if (other == null) {
        return;
      }
      if (other.InitHitStreak != 0) {
        InitHitStreak = other.InitHitStreak;
      }
      if (other.StateChangeTimeThreshold != 0F) {
        StateChangeTimeThreshold = other.StateChangeTimeThreshold;
      }
      if (other.StateChangeThreshold != 0) {
        StateChangeThreshold = other.StateChangeThreshold;
      }
      if (other.MajorChangesThreshold != 0) {
        MajorChangesThreshold = other.MajorChangesThreshold;
      }
      // A present nested message is merged field by field into the existing one instead of
      // replacing it, and an empty target is created first, so the other message's instance is
      // never shared.
      if (other.clusterConfig_ != null) {
        if (clusterConfig_ == null) {
          ClusterConfig = new global::Obrotec.CameraProto.ClusterConfig();
        }
        ClusterConfig.MergeFrom(other.ClusterConfig);
      }
      // Unknown fields from both sides are combined, and the returned set is stored because the
      // call hands back the set to keep.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Public entry for parsing from a stream; it calls back into InternalMergeFrom, and existing
    /// values stay unless the input carries the same field.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads tags until ReadTag returns 0, which marks the end of the input or of the current
    /// nested message's length limit. For a repeated scalar field the last occurrence wins, while
    /// each occurrence of field 5 is merged into a single ClusterConfig.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 ends a group; this message declares no groups, so meeting one returns control
      // to whoever opened it.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Any unmatched tag, including a known field number that arrives with another wire type
          // (for example field 2 as varint tag 16), is saved as an unknown field instead of being
          // rejected.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 8: {
            InitHitStreak = input.ReadUInt32();
            break;
          }
          case 21: {
            StateChangeTimeThreshold = input.ReadFloat();
            break;
          }
          case 24: {
            StateChangeThreshold = input.ReadUInt32();
            break;
          }
          case 32: {
            MajorChangesThreshold = input.ReadUInt32();
            break;
          }
          case 42: {
            // Creating the nested message only when it is absent lets repeated occurrences of
            // field 5 merge together, as the protobuf format requires.
            if (clusterConfig_ == null) {
              ClusterConfig = new global::Obrotec.CameraProto.ClusterConfig();
            }
            input.ReadMessage(ClusterConfig);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Three float fields, numbers 1 to 3, all fixed four-byte values; PlazaConfig carries one of
  /// these as field 5, and it also parses on its own.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ClusterConfig : pb::IMessage<ClusterConfig>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parser whose factory makes an empty ClusterConfig; PlazaConfig builds its nested instance
    /// directly inside its own InternalMergeFrom instead.
    /// </summary>
    private static readonly pb::MessageParser<ClusterConfig> _parser = new pb::MessageParser<ClusterConfig>(() => new ClusterConfig());
    private pb::UnknownFieldSet _unknownFields;
    private float splitThresholdHigh_;
    private float splitThresholdLow_;
    private float stopThreshold_;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ClusterConfig> Parser => _parser;

    /// <summary>
    /// Index 78, one past PlazaConfig's 77 in the same descriptor list.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor => ObrotecReflection.Descriptor.MessageTypes[78];

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Constructors
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ClusterConfig() {
    }

    /// <summary>
    /// With only floats to copy, copying them plus cloning the unknown fields gives a fully
    /// independent message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ClusterConfig(ClusterConfig other) : this() {
      splitThresholdHigh_ = other.splitThresholdHigh_;
      splitThresholdLow_ = other.splitThresholdLow_;
      stopThreshold_ = other.stopThreshold_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ClusterConfig Clone() {
      return new ClusterConfig(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float SplitThresholdHigh {
      get { return splitThresholdHigh_; }
      set {
        splitThresholdHigh_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float SplitThresholdLow {
      get { return splitThresholdLow_; }
      set {
        splitThresholdLow_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float StopThreshold {
      get { return stopThreshold_; }
      set {
        stopThreshold_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ClusterConfig);
    }

    /// <summary>
    /// All three floats compare by bit pattern, then the unknown fields; a stored NaN equals an
    /// identical NaN here even though NaN == NaN is false.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ClusterConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(SplitThresholdHigh, other.SplitThresholdHigh)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(SplitThresholdLow, other.SplitThresholdLow)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(StopThreshold, other.StopThreshold)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1 and XORs in each non-zero float's bitwise hash, so a message with every field
    /// zero and no unknown fields hashes to 1.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (SplitThresholdHigh != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(SplitThresholdHigh);
      if (SplitThresholdLow != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(SplitThresholdLow);
      if (StopThreshold != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(StopThreshold);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Tags 13, 21 and 29 are fields 1, 2 and 3 with wire type 5: 1 &lt;&lt; 3 | 5 = 13, 2 &lt;&lt;
    /// 3 | 5 = 21, 3 &lt;&lt; 3 | 5 = 29.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (SplitThresholdHigh != 0F) {
        output.WriteRawTag(13);
        output.WriteFloat(SplitThresholdHigh);
      }
      if (SplitThresholdLow != 0F) {
        output.WriteRawTag(21);
        output.WriteFloat(SplitThresholdLow);
      }
      if (StopThreshold != 0F) {
        output.WriteRawTag(29);
        output.WriteFloat(StopThreshold);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Each non-zero float adds five bytes, one tag and four value bytes, so a message with all
    /// three set and no unknown fields measures 15; inside PlazaConfig its own tag and length
    /// prefix come on top of that.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (SplitThresholdHigh != 0F) {
        size += 1 + 4;
      }
      if (SplitThresholdLow != 0F) {
        size += 1 + 4;
      }
      if (StopThreshold != 0F) {
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Overwrites only with non-zero floats from the other message; NaN differs from 0F and so is
    /// copied, while -0.0 equals 0F and is not.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ClusterConfig other) {
      if (other == null) {
        return;
      }
      if (other.SplitThresholdHigh != 0F) {
        SplitThresholdHigh = other.SplitThresholdHigh;
      }
      if (other.SplitThresholdLow != 0F) {
        SplitThresholdLow = other.SplitThresholdLow;
      }
      if (other.StopThreshold != 0F) {
        StopThreshold = other.StopThreshold;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Same loop as PlazaConfig's: a tag of 0 ends reading, wire type 4 returns early, and
    /// unmatched tags go to _unknownFields.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case matches only the fixed32 tag; a float field sent with another wire type
          // falls to the default branch.
          case 13: {
            SplitThresholdHigh = input.ReadFloat();
            break;
          }
          case 21: {
            SplitThresholdLow = input.ReadFloat();
            break;
          }
          case 29: {
            StopThreshold = input.ReadFloat();
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Three float fields, Left, Right and Depth, numbered 1 to 3. Its wire layout matches
  /// ClusterConfig tag for tag, so the bytes of one parse as the other with no unknown fields left
  /// over.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class FocusArea : pb::IMessage<FocusArea>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Parser whose factory makes an empty FocusArea for standalone parsing.
    /// </summary>
    private static readonly pb::MessageParser<FocusArea> _parser = new pb::MessageParser<FocusArea>(() => new FocusArea());
    private pb::UnknownFieldSet _unknownFields;
    private float left_;
    private float right_;
    private float depth_;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<FocusArea> Parser => _parser;

    /// <summary>
    /// Index 79 in the shared descriptor list, one past ClusterConfig's 78.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor => ObrotecReflection.Descriptor.MessageTypes[79];

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Constructors
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FocusArea() {
    }

    /// <summary>
    /// Copies the three floats and clones the unknown fields, so the copy can change without
    /// touching the source.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FocusArea(FocusArea other) : this() {
      left_ = other.left_;
      right_ = other.right_;
      depth_ = other.depth_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public FocusArea Clone() {
      return new FocusArea(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Left {
      get { return left_; }
      set {
        left_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Right {
      get { return right_; }
      set {
        right_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public float Depth {
      get { return depth_; }
      set {
        depth_ = value;
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as FocusArea);
    }

    /// <summary>
    /// Compares by bit pattern, so a FocusArea holding 0.0 and one holding -0.0 in the same field
    /// are unequal, even though neither writes that field to the wire.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(FocusArea other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Left, other.Left)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Right, other.Right)) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(Depth, other.Depth)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XOR of the non-zero fields' bitwise hashes onto a seed of 1; since XOR ignores order,
    /// swapping the values of Left and Right leaves the hash unchanged, though Equals still tells
    /// the two apart.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (Left != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Left);
      if (Right != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Right);
      if (Depth != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(Depth);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Diagnostic JSON text, not the binary encoding that WriteTo produces.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Writes Left, Right and Depth in field order under tags 13, 21 and 29, each followed by four
    /// little-endian bytes; zero fields are left out, so an all-zero FocusArea without unknown
    /// fields encodes to no bytes at all.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (Left != 0F) {
        output.WriteRawTag(13);
        output.WriteFloat(Left);
      }
      if (Right != 0F) {
        output.WriteRawTag(21);
        output.WriteFloat(Right);
      }
      if (Depth != 0F) {
        output.WriteRawTag(29);
        output.WriteFloat(Depth);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Five bytes per non-zero float: Left = 1 and Depth = 2 with Right at 0 gives 5 + 5 = 10.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (Left != 0F) {
        size += 1 + 4;
      }
      if (Right != 0F) {
        size += 1 + 4;
      }
      if (Depth != 0F) {
        size += 1 + 4;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Non-zero fields of the other message replace this one's; a Right of 0 in the other message
    /// leaves this Right as it was.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(FocusArea other) {
      if (other == null) {
        return;
      }
      if (other.Left != 0F) {
        Left = other.Left;
      }
      if (other.Right != 0F) {
        Right = other.Right;
      }
      if (other.Depth != 0F) {
        Depth = other.Depth;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads until tag 0, leaves on an end-group tag and keeps unmatched tags; if a field number
    /// appears twice, the later float wins.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 13: {
            Left = input.ReadFloat();
            break;
          }
          case 21: {
            Right = input.ReadFloat();
            break;
          }
          case 29: {
            Depth = input.ReadFloat();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
