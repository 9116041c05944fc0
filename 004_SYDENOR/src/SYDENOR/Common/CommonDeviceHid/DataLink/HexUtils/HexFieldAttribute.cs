/*
 * Marks a property with where its value sits in a byte sequence (start index and length), plus a
 * field type, format text and a byte-reversal flag, all stored read-only.
 */
using System;

namespace SYDENOR.Common.CommonDeviceHid.DataLink.HexUtils
{
    [AttributeUsage(AttributeTargets.Property)]
    public class HexFieldAttribute : Attribute
    {
        public int StartIndex { get; }
        public int Length { get; }
        public FieldType Type { get; }
        public string Format { get; }
        public bool ReverseBytes { get; }

        public HexFieldAttribute(int startIndex, int length, FieldType type = FieldType.Byte, string format = "", bool reverseBytes = false)
        {
            StartIndex = startIndex;
            Length = length;
            Type = type;
            Format = format;
            ReverseBytes = reverseBytes;
        }
    }
}
