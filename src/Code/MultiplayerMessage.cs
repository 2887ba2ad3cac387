/*
 * Holds one multiplayer message, with a constructor per message type, and converts it to and from
 * bytes. The layout is: int32 type, int32 UTF-8 byte length plus name bytes, int32 value, int32
 * length plus id bytes, int32 count plus preset ints, int32 count plus range ints, and int32
 * powerup. BitConverter uses the machine's byte order, so both ends must share endianness. Equals
 * compares every field, including array contents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class MultiplayerMessage
{
    public enum MessageType
    {
        Decide,
        Init,
        Swipe,
        End,
        Pause,
        Ping,
    }

    public MultiplayerMessage.MessageType Type;
    public int Value;
    public int[] PresetColors;
    public int[] ColorRange;
    public PowerupManager.PowerupType PowerupType;
    /// <summary>
    /// Name and Id start as a single space so that constructors that skip them still serialize,
    /// since GetByteCount throws on null.
    /// </summary>
    public string Name = " ";
    public string Id = " ";

    /// <summary>
    /// Builds a Swipe message; fields a constructor doesn't set keep their defaults.
    /// </summary>
    public MultiplayerMessage(string _name, int _value, PowerupManager.PowerupType _powerupType)
    {
        Type = MessageType.Swipe;
        Name = _name;
        Value = _value;
        PowerupType = _powerupType;
    }

    public MultiplayerMessage(string _name, int _value, string _id)
    {
        Type = MessageType.Decide;
        Name = _name;
        Value = _value;
        Id = _id;
    }

    public MultiplayerMessage(string _name, int[] _presetColors, int[] _colorRange)
    {
        Type = MessageType.Init;
        Name = _name;
        PresetColors = _presetColors;
        ColorRange = _colorRange;
    }

    public MultiplayerMessage(string _name, int _value)
    {
        Type = MessageType.End;
        Name = _name;
        Value = _value;
    }

    public MultiplayerMessage(byte[] byteArray)
    {

        System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
        int pos = 0;

        // Any int32 is accepted as the type, with no range check.
        Type = (MultiplayerMessage.MessageType)BitConverter.ToInt32(byteArray, pos);
        pos += 4;

        int nameLength = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        // Length fields are checked before reading. With a 20-byte array at pos 8, a nameLength of
        // 15 exceeds the 12 remaining bytes and throws.
        CheckLength(byteArray, pos, nameLength, 1);
        Name = new string(utf8.GetChars(byteArray, pos, nameLength));
        pos += nameLength;

        Value = BitConverter.ToInt32(byteArray, pos);
        pos += 4;

        int idLength = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, idLength, 1);
        Id = new string(utf8.GetChars(byteArray, pos, idLength));
        pos += idLength;

        int presetCount = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        // For ints the remaining bytes are divided by 4, so 10 bytes left allow at most 2 entries.
        CheckLength(byteArray, pos, presetCount, 4);
        // A count of 0 leaves the array null, so an empty array sent by ToByteArray comes back as
        // null.
        if (presetCount > 0)
        {
            PresetColors = new int[presetCount];
            for (int j = 0; j < presetCount; j++)
            {
                PresetColors[j] = BitConverter.ToInt32(byteArray, pos); pos += 4;
            }
        }

        int rangeCount = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, rangeCount, 4);
        if (rangeCount > 0)
        {
            ColorRange = new int[rangeCount];
            for (int j = 0; j < rangeCount; j++)
            {
                ColorRange[j] = BitConverter.ToInt32(byteArray, pos); pos += 4;
            }
        }

        PowerupType = (PowerupManager.PowerupType)BitConverter.ToInt32(byteArray, pos); pos += 4;
    }

    private static void CheckLength(byte[] byteArray, int pos, int count, int elementSize)
    {
        // Dividing the remaining bytes, rather than multiplying count, avoids int overflow for
        // huge counts.
        if (count < 0 || count > (byteArray.Length - pos) / elementSize)
        {
            throw new ArgumentOutOfRangeException("byteArray", "Length field exceeds message size.");
        }
    }

    public override string ToString()
    {
        // Only type, name and value are shown.
        return "MP_MESSAGE(" + Type.ToString() + ", " + Name + ", " + Value + ")";
    }

    public byte[] ToByteArray()
    {
        System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
        List<byte> ret = new List<byte>();

        ret.AddRange(BitConverter.GetBytes((int)Type));
        
        // The prefix is the UTF-8 byte count, not the character count, so non-ASCII names match
        // what the reader consumes.
        byte[] numString = BitConverter.GetBytes(utf8.GetByteCount(Name));
        byte[] charName = utf8.GetBytes(Name);
        
        ret.AddRange(numString);
        ret.AddRange(charName);

        ret.AddRange(BitConverter.GetBytes(Value));

        byte[] numId = BitConverter.GetBytes(utf8.GetByteCount(Id));
        byte[] charId = utf8.GetBytes(Id);

        ret.AddRange(numId);
        ret.AddRange(charId);

        // Null and empty arrays both write a count of 0 with no elements.
        ret.AddRange(BitConverter.GetBytes(PresetColors == null ? 0 : PresetColors.Length));
        if (PresetColors != null && PresetColors.Length > 0)
        {
            List<byte> presetBytes = new List<byte>();
            for (int i = 0; i < PresetColors.Length; i++)
            {
                presetBytes.AddRange(BitConverter.GetBytes(PresetColors[i]));
            }
            ret.AddRange(presetBytes);
        }

        ret.AddRange(BitConverter.GetBytes(ColorRange == null ? 0 : ColorRange.Length));
        if (ColorRange != null && ColorRange.Length > 0)
        {
            List<byte> rangeBytes = new List<byte>();
            for (int i = 0; i < ColorRange.Length; i++)
            {
                rangeBytes.AddRange(BitConverter.GetBytes(ColorRange[i]));
            }
            ret.AddRange(rangeBytes);
        }

        ret.AddRange(BitConverter.GetBytes((int)PowerupType));

        return ret.ToArray();
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        MultiplayerMessage o = obj as MultiplayerMessage;
        if (o == null)
        {
            return false;
        }
        if (Type != o.Type ||
            Name != o.Name ||
            Value != o.Value ||
            Id != o.Id ||
            PowerupType != o.PowerupType)
        {
            return false;
        }

        // Array contents are compared by Util.CompareIntArray.
        if (!Util.CompareIntArray(PresetColors, o.PresetColors) ||
            !Util.CompareIntArray(ColorRange, o.ColorRange))
        {
            return false;
        }

        return true;
    }
}
