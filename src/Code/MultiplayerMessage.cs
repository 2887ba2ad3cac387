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
    public string Name = " ";
    public string Id = " ";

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

        Type = (MultiplayerMessage.MessageType)BitConverter.ToInt32(byteArray, pos);
        pos += 4;

        int s = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, s, 1);
        Name = new string(utf8.GetChars(byteArray, pos, s));
        pos += s;

        Value = BitConverter.ToInt32(byteArray, pos);
        pos += 4;

        int k = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, k, 1);
        Id = new string(utf8.GetChars(byteArray, pos, k));
        pos += k;

        int i = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, i, 4);
        if (i > 0)
        {
            PresetColors = new int[i];
            for (int j = 0; j < i; j++)
            {
                PresetColors[j] = BitConverter.ToInt32(byteArray, pos); pos += 4;
            }
        }

        int l = BitConverter.ToInt32(byteArray, pos);
        pos += 4;
        CheckLength(byteArray, pos, l, 4);
        if (l > 0)
        {
            ColorRange = new int[l];
            for (int j = 0; j < l; j++)
            {
                ColorRange[j] = BitConverter.ToInt32(byteArray, pos); pos += 4;
            }
        }

        PowerupType = (PowerupManager.PowerupType)BitConverter.ToInt32(byteArray, pos); pos += 4;
    }

    private static void CheckLength(byte[] byteArray, int pos, int count, int elementSize)
    {
        if (count < 0 || count > (byteArray.Length - pos) / elementSize)
        {
            throw new ArgumentOutOfRangeException("byteArray", "Length field exceeds message size.");
        }
    }

    public override string ToString()
    {
        return "MP_MESSAGE(" + Type.ToString() + ", " + Name + ", " + Value + ")";
    }

    public byte[] ToByteArray()
    {
        System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
        List<byte> ret = new List<byte>();

        byte[] c = BitConverter.GetBytes((int)Type);
        ret.AddRange(c);
        
        byte[] numString = BitConverter.GetBytes(utf8.GetByteCount(Name));
        byte[] charName = utf8.GetBytes(Name);
        
        ret.AddRange(numString);
        ret.AddRange(charName);

        byte[] bn = BitConverter.GetBytes(Value);
        ret.AddRange(bn);

        byte[] numId = BitConverter.GetBytes(utf8.GetByteCount(Id));
        byte[] charId = utf8.GetBytes(Id);

        ret.AddRange(numId);
        ret.AddRange(charId);

        byte[] d = BitConverter.GetBytes(PresetColors == null ? 0 : PresetColors.Length);
        ret.AddRange(d);
        if (PresetColors != null && PresetColors.Length > 0)
        {
            List<byte> e = new List<byte>();
            for (int i = 0; i < PresetColors.Length; i++)
            {
                e.AddRange(BitConverter.GetBytes(PresetColors[i]));
            }
            ret.AddRange(e);
        }

        byte[] f = BitConverter.GetBytes(ColorRange == null ? 0 : ColorRange.Length);
        ret.AddRange(f);
        if (ColorRange != null && ColorRange.Length > 0)
        {
            List<byte> g = new List<byte>();
            for (int i = 0; i < ColorRange.Length; i++)
            {
                g.AddRange(BitConverter.GetBytes(ColorRange[i]));
            }
            ret.AddRange(g);
        }

        byte[] h = BitConverter.GetBytes((int)PowerupType);
        ret.AddRange(h);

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

        if (!Util.CompareIntArray(PresetColors, o.PresetColors) ||
            !Util.CompareIntArray(ColorRange, o.ColorRange))
        {
            return false;
        }

        return true;
    }
}
