/*
 * Two protocol buffer messages for video settings: a response that reports errors, a product
 * identity and a RightSight configuration, and a request that sets an anti-flicker mode for a
 * product. Each class writes itself through InternalWriteTo, predicts that output with
 * CalculateSize, and rebuilds itself in InternalMergeFrom by reading tags in a loop until input
 * ends. Fields still at their default (empty string, zero enum, null message) are left out of
 * writing, sizing and hashing, so such fields cost no bytes on the wire. Tags neither class
 * recognizes are kept in _unknownFields and written back after the known fields.
 */
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Garlanix.Proto {

  /// <summary>
  /// The debugger shows the JSON text that ToString builds.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class SetRightSightConfigurationResponse : IMessage<SetRightSightConfigurationResponse>, IMessage, System.IEquatable<SetRightSightConfigurationResponse>, IDeepCloneable<SetRightSightConfigurationResponse>, IBufferMessage {
    public const int ErrorsFieldNumber = 1;
    public const int ProductUuidFieldNumber = 2;
    public const int ProductModelFieldNumber = 3;
    public const int RightSightConfigurationFieldNumber = 4;

    private static readonly MessageParser<SetRightSightConfigurationResponse> _parser =
      new MessageParser<SetRightSightConfigurationResponse>(() => new SetRightSightConfigurationResponse());

    /// <summary>
    /// Tag 10 is field 1 with wire type 2, length-delimited (1 &lt;&lt; 3 | 2), so each Error is
    /// written as its own length-prefixed entry.
    /// </summary>
    private static readonly FieldCodec<Error> _repeated_errors_codec = FieldCodec.ForMessage(10u, Error.Parser);

    private UnknownFieldSet _unknownFields;
    private readonly RepeatedField<Error> errors_ = new RepeatedField<Error>();
    private string productUuid_ = "";
    /// <summary>
    /// A zero enum value counts as unset, so it is never written or merged in.
    /// </summary>
    private Product.Types.Model productModel_;
    private RightSightConfiguration rightSightConfiguration_;

    public static MessageParser<SetRightSightConfigurationResponse> Parser {
      get { return _parser; }
    }

    public static MessageDescriptor Descriptor {
      // Index 1 is this message's position in the reflection descriptor's message list, so it must
      // follow the declaration order there.
      get { return VideoSettingsRequestsReflection.Descriptor.MessageTypes[1]; }
    }

    MessageDescriptor IMessage.Descriptor {
      get { return Descriptor; }
    }

    public SetRightSightConfigurationResponse() {
    }

    public SetRightSightConfigurationResponse(SetRightSightConfigurationResponse other) : this() {
      // Both the list and the nested configuration are copied, so the clone shares neither with
      // the source.
      errors_ = other.errors_.Clone();
      productUuid_ = other.productUuid_;
      productModel_ = other.productModel_;
      rightSightConfiguration_ = other.rightSightConfiguration_ != null ? other.rightSightConfiguration_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public SetRightSightConfigurationResponse Clone() {
      return new SetRightSightConfigurationResponse(this);
    }

    public RepeatedField<Error> Errors {
      get { return errors_; }
    }

    public string ProductUuid {
      get { return productUuid_; }
      // CheckNotNull rejects null, so productUuid_ is never null, and the Length checks elsewhere
      // rely on that.
      set { productUuid_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public Product.Types.Model ProductModel {
      get { return productModel_; }
      set { productModel_ = value; }
    }

    public RightSightConfiguration RightSightConfiguration {
      get { return rightSightConfiguration_; }
      // Null is allowed and means the configuration is absent, so nothing is written for field 4.
      set { rightSightConfiguration_ = value; }
    }

    public override bool Equals(object other) {
      return Equals(other as SetRightSightConfigurationResponse);
    }

    public bool Equals(SetRightSightConfigurationResponse other) {
      if (other == null)
        return false;
      if (ReferenceEquals(other, this))
        return true;
      // RepeatedField compares its elements pairwise and in order, so the same errors in a
      // different order do not count as equal.
      if (!errors_.Equals(other.errors_))
        return false;
      if (ProductUuid != other.ProductUuid)
        return false;
      if (ProductModel != other.ProductModel)
        return false;
      if (!Equals(RightSightConfiguration, other.RightSightConfiguration))
        return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      // Default-valued fields are skipped, so a field left at its default and one reset to it give
      // the same hash, which keeps hashing consistent with Equals.
      int hash = 1;
      hash ^= errors_.GetHashCode();
      if (ProductUuid.Length != 0)
        hash ^= ProductUuid.GetHashCode();
      if ((int)ProductModel != 0)
        hash ^= ProductModel.GetHashCode();
      if (rightSightConfiguration_ != null)
        hash ^= RightSightConfiguration.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString() {
      // Used by DebuggerDisplay and for diagnostics only; it is not the wire format.
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output) {
      // WriteRawMessage hands the work to InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
      // Fields go out in field-number order; the repeated codec writes tag 10 before each element.
      errors_.WriteTo(ref output, _repeated_errors_codec);
      if (ProductUuid.Length != 0) {
        // Tag 18 is field 2 with wire type 2 (2 << 3 | 2), followed by the length-prefixed UTF-8
        // string.
        output.WriteRawTag(18);
        output.WriteString(ProductUuid);
      }
      if ((int)ProductModel != 0) {
        // Tag 24 is field 3 with wire type 0, varint (3 << 3 | 0).
        output.WriteRawTag(24);
        output.WriteEnum((int)ProductModel);
      }
      if (rightSightConfiguration_ != null) {
        // Tag 34 is field 4, length-delimited (4 << 3 | 2); WriteMessage writes the nested size
        // first.
        output.WriteRawTag(34);
        output.WriteMessage(RightSightConfiguration);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize() {
      int size = 0;
      size += errors_.CalculateSize(_repeated_errors_codec);
      // The leading 1 is the single tag byte, because field numbers below 16 fit a one-byte tag;
      // ComputeStringSize already counts the length prefix.
      if (ProductUuid.Length != 0)
        size += 1 + CodedOutputStream.ComputeStringSize(ProductUuid);
      if ((int)ProductModel != 0)
        size += 1 + CodedOutputStream.ComputeEnumSize((int)ProductModel);
      if (rightSightConfiguration_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(RightSightConfiguration);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(SetRightSightConfigurationResponse other) {
      if (other == null)
        return;
      // Errors are appended, not replaced, so merging two responses with one error each yields
      // two.
      errors_.Add(other.errors_);
      // A scalar is copied only when the source holds a non-default value, so merging can never
      // reset a field back to its default.
      if (other.ProductUuid.Length != 0)
        ProductUuid = other.ProductUuid;
      if ((int)other.ProductModel != 0)
        ProductModel = other.ProductModel;
      if (other.rightSightConfiguration_ != null) {
        // The nested configuration is merged field by field into the existing one instead of being
        // replaced.
        if (rightSightConfiguration_ == null)
          RightSightConfiguration = new RightSightConfiguration();
        RightSightConfiguration.MergeFrom(other.RightSightConfiguration);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) {
      // ReadRawMessage routes parsing to InternalMergeFrom, so reading into an instance that
      // already holds data merges into it.
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0u) {
        // Wire type 4 marks an end-group tag; returning here stops at the close of an enclosing
        // group.
        if ((tag & 7u) == 4u)
          return;
        switch (tag) {
          case 10:
            errors_.AddEntriesFrom(ref input, _repeated_errors_codec);
            break;
          case 18:
            // If field 2 appears more than once, the last value read wins.
            ProductUuid = input.ReadString();
            break;
          case 24:
            // The integer is cast as is, so enum numbers this build does not know are still kept
            // and written back.
            ProductModel = (Product.Types.Model)input.ReadEnum();
            break;
          case 34:
            // A repeated field-4 entry merges into the configuration already read instead of
            // replacing it.
            if (rightSightConfiguration_ == null)
              RightSightConfiguration = new RightSightConfiguration();
            input.ReadMessage(RightSightConfiguration);
            break;
          default:
            // Unrecognized tags are stored with their data and written again by InternalWriteTo.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }

  /// <summary>
  /// Request carrying the product identity and the anti-flicker mode to apply; it has no nested
  /// messages, so copying and merging are purely field assignments.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class SetAntiFlickerConfigurationRequest : IMessage<SetAntiFlickerConfigurationRequest>, IMessage, System.IEquatable<SetAntiFlickerConfigurationRequest>, IDeepCloneable<SetAntiFlickerConfigurationRequest>, IBufferMessage {
    public const int ProductUuidFieldNumber = 1;
    public const int ProductModelFieldNumber = 2;
    public const int AntiFlickerModeFieldNumber = 3;

    private static readonly MessageParser<SetAntiFlickerConfigurationRequest> _parser =
      new MessageParser<SetAntiFlickerConfigurationRequest>(() => new SetAntiFlickerConfigurationRequest());

    private UnknownFieldSet _unknownFields;
    private string productUuid_ = "";
    private Product.Types.Model productModel_;
    private VideoSettingsConfiguration.Types.AntiFlickerMode antiFlickerMode_;

    public static MessageParser<SetAntiFlickerConfigurationRequest> Parser {
      get { return _parser; }
    }

    public static MessageDescriptor Descriptor {
      // Index 2 points at this message in the same descriptor's message list.
      get { return VideoSettingsRequestsReflection.Descriptor.MessageTypes[2]; }
    }

    MessageDescriptor IMessage.Descriptor {
      get { return Descriptor; }
    }

    public SetAntiFlickerConfigurationRequest() {
    }

    /// <summary>
    /// All fields are strings or enums, so assigning them is a full copy; only the unknown fields
    /// need a clone.
    /// </summary>
    public SetAntiFlickerConfigurationRequest(SetAntiFlickerConfigurationRequest other) : this() {
      productUuid_ = other.productUuid_;
      productModel_ = other.productModel_;
      antiFlickerMode_ = other.antiFlickerMode_;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public SetAntiFlickerConfigurationRequest Clone() {
      return new SetAntiFlickerConfigurationRequest(this);
    }

    public string ProductUuid {
      get { return productUuid_; }
      set { productUuid_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public Product.Types.Model ProductModel {
      get { return productModel_; }
      set { productModel_ = value; }
    }

    public VideoSettingsConfiguration.Types.AntiFlickerMode AntiFlickerMode {
      get { return antiFlickerMode_; }
      set { antiFlickerMode_ = value; }
    }

    public override bool Equals(object other) {
      return Equals(other as SetAntiFlickerConfigurationRequest);
    }

    public bool Equals(SetAntiFlickerConfigurationRequest other) {
      if (other == null)
        return false;
      if (ReferenceEquals(other, this))
        return true;
      if (ProductUuid != other.ProductUuid)
        return false;
      if (ProductModel != other.ProductModel)
        return false;
      if (AntiFlickerMode != other.AntiFlickerMode)
        return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      if (ProductUuid.Length != 0)
        hash ^= ProductUuid.GetHashCode();
      if ((int)ProductModel != 0)
        hash ^= ProductModel.GetHashCode();
      // A zero anti-flicker mode is treated as unset and leaves the hash unchanged.
      if ((int)AntiFlickerMode != 0)
        hash ^= AntiFlickerMode.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output) {
      if (ProductUuid.Length != 0) {
        // Tag 10 is field 1, length-delimited (1 << 3 | 2).
        output.WriteRawTag(10);
        output.WriteString(ProductUuid);
      }
      if ((int)ProductModel != 0) {
        // Tag 16 is field 2 as a varint (2 << 3 | 0).
        output.WriteRawTag(16);
        output.WriteEnum((int)ProductModel);
      }
      if ((int)AntiFlickerMode != 0) {
        // Tag 24 is field 3 as a varint (3 << 3 | 0); here it holds the anti-flicker mode, not the
        // product model as in the response.
        output.WriteRawTag(24);
        output.WriteEnum((int)AntiFlickerMode);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize() {
      int size = 0;
      if (ProductUuid.Length != 0)
        size += 1 + CodedOutputStream.ComputeStringSize(ProductUuid);
      if ((int)ProductModel != 0)
        size += 1 + CodedOutputStream.ComputeEnumSize((int)ProductModel);
      if ((int)AntiFlickerMode != 0)
        size += 1 + CodedOutputStream.ComputeEnumSize((int)AntiFlickerMode);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(SetAntiFlickerConfigurationRequest other) {
      if (other == null)
        return;
      if (other.ProductUuid.Length != 0)
        ProductUuid = other.ProductUuid;
      if ((int)other.ProductModel != 0)
        ProductModel = other.ProductModel;
      // Merging a request whose mode is zero keeps the current mode.
      if ((int)other.AntiFlickerMode != 0)
        AntiFlickerMode = other.AntiFlickerMode;
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0u) {
        // An end-group tag (wire type 4) ends parsing of this message.
        if ((tag & 7u) == 4u)
          return;
        switch (tag) {
          case 10:
            ProductUuid = input.ReadString();
            break;
          case 16:
            ProductModel = (Product.Types.Model)input.ReadEnum();
            break;
          case 24:
            // Unknown mode numbers are kept as their raw integer after the cast.
            AntiFlickerMode = (VideoSettingsConfiguration.Types.AntiFlickerMode)input.ReadEnum();
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
