namespace Lorvinor.Aggtrades
{
    public static class AggtradesReflection
    {
        private static readonly string[] DescriptorDataParts =
        {
            "<DESCRIPTOR_DATA_PART_01>",
            "<DESCRIPTOR_DATA_PART_02>",
            "<DESCRIPTOR_DATA_PART_03>",
            "<DESCRIPTOR_DATA_PART_04>",
            "<DESCRIPTOR_DATA_PART_05>",
            "<DESCRIPTOR_DATA_PART_06>",
            "<DESCRIPTOR_DATA_PART_07>",
            "<DESCRIPTOR_DATA_PART_08>",
            "<DESCRIPTOR_DATA_PART_09>",
            "<DESCRIPTOR_DATA_PART_10>",
            "<DESCRIPTOR_DATA_PART_11>",
            "<DESCRIPTOR_DATA_PART_12>",
            "<DESCRIPTOR_DATA_PART_13>",
            "<DESCRIPTOR_DATA_PART_14>",
            "<DESCRIPTOR_DATA_PART_15>",
            "<DESCRIPTOR_DATA_PART_16>",
            "<DESCRIPTOR_DATA_PART_17>",
            "<DESCRIPTOR_DATA_PART_18>",
        };

        private static Google.Protobuf.Reflection.FileDescriptor descriptor;

        public static Google.Protobuf.Reflection.FileDescriptor Descriptor
        {
            get { return descriptor; }
        }

        static AggtradesReflection()
        {
            byte[] descriptorData = System.Convert.FromBase64String(string.Concat(DescriptorDataParts));
            descriptor = Google.Protobuf.Reflection.FileDescriptor.FromGeneratedCode(
                descriptorData,
                new Google.Protobuf.Reflection.FileDescriptor[] { },
                new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                    new System.Type[] { typeof(Market) },
                    null,
                    new Google.Protobuf.Reflection.GeneratedClrTypeInfo[]
                    {
                        new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                            typeof(SubscribeRequest),
                            SubscribeRequest.Parser,
                            new[] { "Symbols", "FromTsMs", "ToTsMs", "FromAggId", "BatchSize", "IncludeLive", "IsFutures" },
                            null, null, null, null),
                        new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                            typeof(StreamEnvelope),
                            StreamEnvelope.Parser,
                            new[] { "<STREAM_ENVELOPE_FIELD_1>", "<STREAM_ENVELOPE_FIELD_2>", "<STREAM_ENVELOPE_FIELD_3>" },
                            new[] { "<STREAM_ENVELOPE_ONEOF_1>" },
                            null, null, null),
                        new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                            typeof(Heartbeat),
                            Heartbeat.Parser,
                            new[] { "<HEARTBEAT_FIELD_1>" },
                            null, null, null, null),
                        new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                            typeof(EndOfHistory),
                            EndOfHistory.Parser,
                            null, null, null, null, null),
                        new Google.Protobuf.Reflection.GeneratedClrTypeInfo(
                            typeof(TradeBatch),
                            TradeBatch.Parser,
                            new[]
                            {
                                "<TRADE_BATCH_FIELD_1>", "<TRADE_BATCH_FIELD_2>", "<TRADE_BATCH_FIELD_3>", "<TRADE_BATCH_FIELD_4>",
                                "<TRADE_BATCH_FIELD_5>", "<TRADE_BATCH_FIELD_6>", "<TRADE_BATCH_FIELD_7>",
                            },
                            null, null, null, null),
                    }));
        }
    }

    [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class SubscribeRequest : Google.Protobuf.IMessage<SubscribeRequest>, Google.Protobuf.IBufferMessage
    {
        private static readonly Google.Protobuf.MessageParser<SubscribeRequest> _parser =
            new Google.Protobuf.MessageParser<SubscribeRequest>(() => new SubscribeRequest());

        private Google.Protobuf.UnknownFieldSet _unknownFields;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.MessageParser<SubscribeRequest> Parser { get { return _parser; } }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
        {
            get { return AggtradesReflection.Descriptor.MessageTypes[0]; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SubscribeRequest()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SubscribeRequest(SubscribeRequest other) : this()
        {
            symbols_ = other.symbols_.Clone();
            fromTsMs_ = other.fromTsMs_;
            toTsMs_ = other.toTsMs_;
            fromAggId_ = other.fromAggId_;
            batchSize_ = other.batchSize_;
            includeLive_ = other.includeLive_;
            isFutures_ = other.isFutures_;
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SubscribeRequest Clone()
        {
            return new SubscribeRequest(this);
        }

        public const int SymbolsFieldNumber = 1;
        private static readonly Google.Protobuf.FieldCodec<string> _repeated_symbols_codec =
            Google.Protobuf.FieldCodec.ForString(10);
        private readonly Google.Protobuf.Collections.RepeatedField<string> symbols_ =
            new Google.Protobuf.Collections.RepeatedField<string>();

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Google.Protobuf.Collections.RepeatedField<string> Symbols
        {
            get { return symbols_; }
        }

        public const int FromTsMsFieldNumber = 2;
        private long fromTsMs_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long FromTsMs
        {
            get { return fromTsMs_; }
            set { fromTsMs_ = value; }
        }

        public const int ToTsMsFieldNumber = 3;
        private long toTsMs_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public long ToTsMs
        {
            get { return toTsMs_; }
            set { toTsMs_ = value; }
        }

        public const int FromAggIdFieldNumber = 4;
        private ulong fromAggId_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public ulong FromAggId
        {
            get { return fromAggId_; }
            set { fromAggId_ = value; }
        }

        public const int BatchSizeFieldNumber = 5;
        private uint batchSize_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public uint BatchSize
        {
            get { return batchSize_; }
            set { batchSize_ = value; }
        }

        public const int IncludeLiveFieldNumber = 6;
        private bool includeLive_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IncludeLive
        {
            get { return includeLive_; }
            set { includeLive_ = value; }
        }

        public const int IsFuturesFieldNumber = 7;
        private bool isFutures_;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IsFutures
        {
            get { return isFutures_; }
            set { isFutures_ = value; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as SubscribeRequest);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(SubscribeRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (!symbols_.Equals(other.symbols_)) return false;
            if (FromTsMs != other.FromTsMs) return false;
            if (ToTsMs != other.ToTsMs) return false;
            if (FromAggId != other.FromAggId) return false;
            if (BatchSize != other.BatchSize) return false;
            if (IncludeLive != other.IncludeLive) return false;
            if (IsFutures != other.IsFutures) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            hash ^= symbols_.GetHashCode();
            if (FromTsMs != 0L) hash ^= FromTsMs.GetHashCode();
            if (ToTsMs != 0L) hash ^= ToTsMs.GetHashCode();
            if (FromAggId != 0UL) hash ^= FromAggId.GetHashCode();
            if (BatchSize != 0) hash ^= BatchSize.GetHashCode();
            if (IncludeLive != false) hash ^= IncludeLive.GetHashCode();
            if (IsFutures != false) hash ^= IsFutures.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(Google.Protobuf.CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
        {
            symbols_.WriteTo(ref output, _repeated_symbols_codec);
            if (FromTsMs != 0L)
            {
                output.WriteRawTag(16);
                output.WriteInt64(FromTsMs);
            }
            if (ToTsMs != 0L)
            {
                output.WriteRawTag(24);
                output.WriteInt64(ToTsMs);
            }
            if (FromAggId != 0UL)
            {
                output.WriteRawTag(32);
                output.WriteUInt64(FromAggId);
            }
            if (BatchSize != 0)
            {
                output.WriteRawTag(40);
                output.WriteUInt32(BatchSize);
            }
            if (IncludeLive != false)
            {
                output.WriteRawTag(48);
                output.WriteBool(IncludeLive);
            }
            if (IsFutures != false)
            {
                output.WriteRawTag(56);
                output.WriteBool(IsFutures);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            size += symbols_.CalculateSize(_repeated_symbols_codec);
            if (FromTsMs != 0L)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(FromTsMs);
            }
            if (ToTsMs != 0L)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt64Size(ToTsMs);
            }
            if (FromAggId != 0UL)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt64Size(FromAggId);
            }
            if (BatchSize != 0)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt32Size(BatchSize);
            }
            if (IncludeLive != false)
            {
                size += 1 + 1;
            }
            if (IsFutures != false)
            {
                size += 1 + 1;
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(SubscribeRequest other)
        {
            if (other == null)
            {
                return;
            }
            symbols_.Add(other.symbols_);
            if (other.FromTsMs != 0L)
            {
                FromTsMs = other.FromTsMs;
            }
            if (other.ToTsMs != 0L)
            {
                ToTsMs = other.ToTsMs;
            }
            if (other.FromAggId != 0UL)
            {
                FromAggId = other.FromAggId;
            }
            if (other.BatchSize != 0)
            {
                BatchSize = other.BatchSize;
            }
            if (other.IncludeLive != false)
            {
                IncludeLive = other.IncludeLive;
            }
            if (other.IsFutures != false)
            {
                IsFutures = other.IsFutures;
            }
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Google.Protobuf.CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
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
                        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                        symbols_.AddEntriesFrom(ref input, _repeated_symbols_codec);
                        break;
                    case 16:
                        FromTsMs = input.ReadInt64();
                        break;
                    case 24:
                        ToTsMs = input.ReadInt64();
                        break;
                    case 32:
                        FromAggId = input.ReadUInt64();
                        break;
                    case 40:
                        BatchSize = input.ReadUInt32();
                        break;
                    case 48:
                        IncludeLive = input.ReadBool();
                        break;
                    case 56:
                        IsFutures = input.ReadBool();
                        break;
                }
            }
        }
    }
}
