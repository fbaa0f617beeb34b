using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Lorvinor.Aggtrades
{
    // The stream messages of the lorvinor.aggtrades package, written in protoc's shape beside SubscribeRequest
    // (Aggtrades.cs). Only the fields the client reads are declared; others on the wire are kept as unknown fields.
    //
    //   message StreamEnvelope { oneof payload { TradeBatch batch = 1; Heartbeat heartbeat = 2; EndOfHistory eoh = 3; } }
    //   message Heartbeat { }
    //   message EndOfHistory { }
    //   message TradeBatch { repeated int64 agg_id = 1; repeated int64 event_time_ms = 2; repeated string price = 3;
    //                        repeated string qty = 4; repeated bool is_maker = 5; }

    public sealed class StreamEnvelope : IMessage<StreamEnvelope>, IBufferMessage
    {
        /// <summary>
        /// The parser builds a fresh empty envelope for each parse, and the oneof starts at None,
        /// so an empty input yields PayloadCase None.
        /// </summary>
        private static readonly MessageParser<StreamEnvelope> _parser = new MessageParser<StreamEnvelope>(() => new StreamEnvelope());
        private UnknownFieldSet _unknownFields;

        public static MessageParser<StreamEnvelope> Parser { get { return _parser; } }

        public static MessageDescriptor Descriptor
        {
            // Index 1 must match this message's position in the AggtradesReflection descriptor; a
            // wrong index gives reflection and JSON output another message's fields.
            get { return AggtradesReflection.Descriptor.MessageTypes[1]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public StreamEnvelope()
        {
        }

        /// <summary>
        /// Deep copy: only the active payload member is cloned, and the oneof case follows from the
        /// setter used.
        /// </summary>
        public StreamEnvelope(StreamEnvelope other) : this()
        {
            switch (other.PayloadCase)
            {
                case PayloadOneofCase.Batch:
                    Batch = other.Batch.Clone();
                    break;
                case PayloadOneofCase.Heartbeat:
                    Heartbeat = other.Heartbeat.Clone();
                    break;
                case PayloadOneofCase.Eoh:
                    Eoh = other.Eoh.Clone();
                    break;
            }
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public StreamEnvelope Clone()
        {
            return new StreamEnvelope(this);
        }

        public const int BatchFieldNumber = 1;
        public TradeBatch Batch
        {
            // An inactive member reads as null, so test PayloadCase rather than null-checking each
            // member.
            get { return payloadCase_ == PayloadOneofCase.Batch ? (TradeBatch)payload_ : null; }
            set
            {
                // Any assignment replaces whatever member was active; assigning null clears the
                // oneof even if a different member was set.
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Batch;
            }
        }

        public const int HeartbeatFieldNumber = 2;
        public Heartbeat Heartbeat
        {
            get { return payloadCase_ == PayloadOneofCase.Heartbeat ? (Heartbeat)payload_ : null; }
            set
            {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Heartbeat;
            }
        }

        public const int EohFieldNumber = 3;
        public EndOfHistory Eoh
        {
            get { return payloadCase_ == PayloadOneofCase.Eoh ? (EndOfHistory)payload_ : null; }
            set
            {
                payload_ = value;
                payloadCase_ = value == null ? PayloadOneofCase.None : PayloadOneofCase.Eoh;
            }
        }

        /// <summary>
        /// Holds the single active member; payloadCase_ says which type it is, and the getters cast
        /// only when it matches.
        /// </summary>
        private object payload_;

        public enum PayloadOneofCase
        {
            None = 0,
            Batch = 1,
            Heartbeat = 2,
            Eoh = 3,
        }

        private PayloadOneofCase payloadCase_ = PayloadOneofCase.None;

        public PayloadOneofCase PayloadCase
        {
            get { return payloadCase_; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as StreamEnvelope);
        }

        public bool Equals(StreamEnvelope other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // Inactive members read as null on both sides, so these compare only the active
            // payloads.
            if (!Equals(Batch, other.Batch)) return false;
            if (!Equals(Heartbeat, other.Heartbeat)) return false;
            if (!Equals(Eoh, other.Eoh)) return false;
            if (PayloadCase != other.PayloadCase) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            if (payload_ != null) hash ^= payload_.GetHashCode();
            hash ^= (int)payloadCase_;
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // A tag is the field number shifted left three, plus wire type 2 for a
            // length-delimited message: 1 << 3 | 2 = 10, then 18 and 26.
            if (payloadCase_ == PayloadOneofCase.Batch)
            {
                output.WriteRawTag(10);
                output.WriteMessage(Batch);
            }
            if (payloadCase_ == PayloadOneofCase.Heartbeat)
            {
                output.WriteRawTag(18);
                output.WriteMessage(Heartbeat);
            }
            if (payloadCase_ == PayloadOneofCase.Eoh)
            {
                output.WriteRawTag(26);
                output.WriteMessage(Eoh);
            }
            // Unknown fields are written after the known ones, so a round trip keeps their bytes
            // but can move them.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            int size = 0;
            if (payloadCase_ == PayloadOneofCase.Batch)
            {
                // One byte for the tag; ComputeMessageSize adds the length prefix and the body. An
                // empty Heartbeat costs 1 + 1 = 2 bytes.
                size += 1 + CodedOutputStream.ComputeMessageSize(Batch);
            }
            if (payloadCase_ == PayloadOneofCase.Heartbeat)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(Heartbeat);
            }
            if (payloadCase_ == PayloadOneofCase.Eoh)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(Eoh);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Merging a different case replaces the current payload with a copy of the other's;
        /// merging the same case merges the members field by field.
        /// </summary>
        public void MergeFrom(StreamEnvelope other)
        {
            if (other == null)
            {
                return;
            }
            switch (other.PayloadCase)
            {
                case PayloadOneofCase.Batch:
                    if (Batch == null)
                    {
                        Batch = new TradeBatch();
                    }
                    // For batches this appends the other's columns after the current ones.
                    Batch.MergeFrom(other.Batch);
                    break;
                case PayloadOneofCase.Heartbeat:
                    if (Heartbeat == null)
                    {
                        Heartbeat = new Heartbeat();
                    }
                    Heartbeat.MergeFrom(other.Heartbeat);
                    break;
                case PayloadOneofCase.Eoh:
                    if (Eoh == null)
                    {
                        Eoh = new EndOfHistory();
                    }
                    Eoh.MergeFrom(other.Eoh);
                    break;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input or of the current length limit, which ends
            // the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 is an end-group tag; returning leaves it for an enclosing group
                // reader to check.
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    default:
                        // Unrecognised tags, including a known field number sent with another wire
                        // type, are kept so they survive re-serialization.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                    {
                        // A repeated occurrence of the same member merges into the one already
                        // read; a different member read before is replaced.
                        TradeBatch subBuilder = new TradeBatch();
                        if (payloadCase_ == PayloadOneofCase.Batch)
                        {
                            subBuilder.MergeFrom(Batch);
                        }
                        input.ReadMessage(subBuilder);
                        Batch = subBuilder;
                        break;
                    }
                    case 18:
                    {
                        Heartbeat subBuilder = new Heartbeat();
                        if (payloadCase_ == PayloadOneofCase.Heartbeat)
                        {
                            subBuilder.MergeFrom(Heartbeat);
                        }
                        input.ReadMessage(subBuilder);
                        Heartbeat = subBuilder;
                        break;
                    }
                    case 26:
                    {
                        EndOfHistory subBuilder = new EndOfHistory();
                        if (payloadCase_ == PayloadOneofCase.Eoh)
                        {
                            subBuilder.MergeFrom(Eoh);
                        }
                        input.ReadMessage(subBuilder);
                        Eoh = subBuilder;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keep-alive with no fields read by the client.
    /// </summary>
    public sealed class Heartbeat : IMessage<Heartbeat>, IBufferMessage
    {
        /// <summary>
        /// Has no declared fields, so every field on the wire lands in _unknownFields and is
        /// written back unchanged.
        /// </summary>
        private static readonly MessageParser<Heartbeat> _parser = new MessageParser<Heartbeat>(() => new Heartbeat());
        private UnknownFieldSet _unknownFields;

        public static MessageParser<Heartbeat> Parser { get { return _parser; } }

        public static MessageDescriptor Descriptor
        {
            // Index 2 must match this message's position in the AggtradesReflection descriptor.
            get { return AggtradesReflection.Descriptor.MessageTypes[2]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public Heartbeat()
        {
        }

        public Heartbeat(Heartbeat other) : this()
        {
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public Heartbeat Clone()
        {
            return new Heartbeat(this);
        }

        public override bool Equals(object other)
        {
            return Equals(other as Heartbeat);
        }

        public bool Equals(Heartbeat other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return ReferenceEquals(other, this) || Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            // With nothing stored, every empty instance hashes to 1, matching Equals, which treats
            // two empty instances as equal.
            return _unknownFields != null ? _unknownFields.GetHashCode() : 1;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            // An empty heartbeat serializes to zero bytes; only its tag and a zero length appear
            // in the envelope.
            return _unknownFields != null ? _unknownFields.CalculateSize() : 0;
        }

        public void MergeFrom(Heartbeat other)
        {
            if (other == null)
            {
                return;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    return;
                }
                _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            }
        }
    }

    /// <summary>
    /// Marks the end of the history range: what follows is the live tail.
    /// </summary>
    public sealed class EndOfHistory : IMessage<EndOfHistory>, IBufferMessage
    {
        /// <summary>
        /// Same shape as Heartbeat, with no declared fields; only the envelope tag, 26 rather than
        /// 18, tells the two apart on the wire.
        /// </summary>
        private static readonly MessageParser<EndOfHistory> _parser = new MessageParser<EndOfHistory>(() => new EndOfHistory());
        private UnknownFieldSet _unknownFields;

        public static MessageParser<EndOfHistory> Parser { get { return _parser; } }

        public static MessageDescriptor Descriptor
        {
            // Index 3 must match this message's position in the AggtradesReflection descriptor.
            get { return AggtradesReflection.Descriptor.MessageTypes[3]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public EndOfHistory()
        {
        }

        public EndOfHistory(EndOfHistory other) : this()
        {
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public EndOfHistory Clone()
        {
            return new EndOfHistory(this);
        }

        public override bool Equals(object other)
        {
            return Equals(other as EndOfHistory);
        }

        public bool Equals(EndOfHistory other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            return ReferenceEquals(other, this) || Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            return _unknownFields != null ? _unknownFields.GetHashCode() : 1;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            return _unknownFields != null ? _unknownFields.CalculateSize() : 0;
        }

        public void MergeFrom(EndOfHistory other)
        {
            if (other == null)
            {
                return;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    return;
                }
                _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            }
        }
    }

    /// <summary>
    /// A page of aggregated trades as parallel columns: entry i of each column is one trade.
    /// </summary>
    public sealed class TradeBatch : IMessage<TradeBatch>, IBufferMessage
    {
        /// <summary>
        /// Columns are separate repeated fields, and nothing in this class keeps them the same
        /// length, so a reader must check each before indexing entry i.
        /// </summary>
        private static readonly MessageParser<TradeBatch> _parser = new MessageParser<TradeBatch>(() => new TradeBatch());
        private UnknownFieldSet _unknownFields;

        public static MessageParser<TradeBatch> Parser { get { return _parser; } }

        public static MessageDescriptor Descriptor
        {
            // Index 4 must match this message's position in the AggtradesReflection descriptor.
            get { return AggtradesReflection.Descriptor.MessageTypes[4]; }
        }

        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        public TradeBatch()
        {
        }

        public TradeBatch(TradeBatch other) : this()
        {
            // Each column is copied into a new list, so changes to the clone's columns do not
            // reach the source.
            aggId_ = other.aggId_.Clone();
            eventTimeMs_ = other.eventTimeMs_.Clone();
            price_ = other.price_.Clone();
            qty_ = other.qty_.Clone();
            isMaker_ = other.isMaker_.Clone();
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public TradeBatch Clone()
        {
            return new TradeBatch(this);
        }

        public const int AggIdFieldNumber = 1;
        /// <summary>
        /// Tag 10 is field 1 with wire type 2, so int64 columns are written packed as one
        /// length-prefixed run of varints.
        /// </summary>
        private static readonly FieldCodec<long> _repeated_aggId_codec = FieldCodec.ForInt64(10);
        private readonly RepeatedField<long> aggId_ = new RepeatedField<long>();
        public RepeatedField<long> AggId
        {
            get { return aggId_; }
        }

        public const int EventTimeMsFieldNumber = 2;
        private static readonly FieldCodec<long> _repeated_eventTimeMs_codec = FieldCodec.ForInt64(18);
        private readonly RepeatedField<long> eventTimeMs_ = new RepeatedField<long>();
        public RepeatedField<long> EventTimeMs
        {
            get { return eventTimeMs_; }
        }

        public const int PriceFieldNumber = 3;
        /// <summary>
        /// Strings cannot be packed, so each price is its own entry under tag 26 (3 &lt;&lt; 3 |
        /// 2).
        /// </summary>
        private static readonly FieldCodec<string> _repeated_price_codec = FieldCodec.ForString(26);
        private readonly RepeatedField<string> price_ = new RepeatedField<string>();
        public RepeatedField<string> Price
        {
            get { return price_; }
        }

        public const int QtyFieldNumber = 4;
        private static readonly FieldCodec<string> _repeated_qty_codec = FieldCodec.ForString(34);
        private readonly RepeatedField<string> qty_ = new RepeatedField<string>();
        public RepeatedField<string> Qty
        {
            get { return qty_; }
        }

        public const int IsMakerFieldNumber = 5;
        /// <summary>
        /// Tag 42 is field 5 packed; each bool takes one byte inside the run.
        /// </summary>
        private static readonly FieldCodec<bool> _repeated_isMaker_codec = FieldCodec.ForBool(42);
        private readonly RepeatedField<bool> isMaker_ = new RepeatedField<bool>();
        public RepeatedField<bool> IsMaker
        {
            get { return isMaker_; }
        }

        public override bool Equals(object other)
        {
            return Equals(other as TradeBatch);
        }

        public bool Equals(TradeBatch other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            // RepeatedField equality compares element by element in order, so the same trades in
            // another order are unequal.
            if (!aggId_.Equals(other.aggId_)) return false;
            if (!eventTimeMs_.Equals(other.eventTimeMs_)) return false;
            if (!price_.Equals(other.price_)) return false;
            if (!qty_.Equals(other.qty_)) return false;
            if (!isMaker_.Equals(other.isMaker_)) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            hash ^= aggId_.GetHashCode();
            hash ^= eventTimeMs_.GetHashCode();
            hash ^= price_.GetHashCode();
            hash ^= qty_.GetHashCode();
            hash ^= isMaker_.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // Fields are written in field-number order, then the unknown ones.
            aggId_.WriteTo(ref output, _repeated_aggId_codec);
            eventTimeMs_.WriteTo(ref output, _repeated_eventTimeMs_codec);
            price_.WriteTo(ref output, _repeated_price_codec);
            qty_.WriteTo(ref output, _repeated_qty_codec);
            isMaker_.WriteTo(ref output, _repeated_isMaker_codec);
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize()
        {
            int size = 0;
            size += aggId_.CalculateSize(_repeated_aggId_codec);
            size += eventTimeMs_.CalculateSize(_repeated_eventTimeMs_codec);
            size += price_.CalculateSize(_repeated_price_codec);
            size += qty_.CalculateSize(_repeated_qty_codec);
            size += isMaker_.CalculateSize(_repeated_isMaker_codec);
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        public void MergeFrom(TradeBatch other)
        {
            if (other == null)
            {
                return;
            }
            // Appends each column: merging a 3-trade batch into a 2-trade batch gives 5 entries
            // per column, in that order.
            aggId_.Add(other.aggId_);
            eventTimeMs_.Add(other.eventTimeMs_);
            price_.Add(other.price_);
            qty_.Add(other.qty_);
            isMaker_.Add(other.isMaker_);
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                    // Tag 8 is field 1 as a lone varint, so a column sent unpacked is read as
                    // well; 16 and 40 below do the same for fields 2 and 5.
                    case 8:
                        // AddEntriesFrom reads a packed run or a single value, depending on the
                        // tag's wire type.
                        aggId_.AddEntriesFrom(ref input, _repeated_aggId_codec);
                        break;
                    case 18:
                    case 16:
                        eventTimeMs_.AddEntriesFrom(ref input, _repeated_eventTimeMs_codec);
                        break;
                    case 26:
                        price_.AddEntriesFrom(ref input, _repeated_price_codec);
                        break;
                    case 34:
                        qty_.AddEntriesFrom(ref input, _repeated_qty_codec);
                        break;
                    case 42:
                    case 40:
                        isMaker_.AddEntriesFrom(ref input, _repeated_isMaker_codec);
                        break;
                }
            }
        }
    }
}
