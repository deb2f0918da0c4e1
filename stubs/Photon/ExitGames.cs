// Stands in for ExitGames.Client.Photon (Photon's .NET client library): Hashtable, PhotonPeer.RegisterType and the binary serialization of values.
using System;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    /// <summary>Photon's Hashtable: a Dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable()
        {
        }

        public Hashtable(int capacity) : base(capacity)
        {
        }

        public new object this[object key]
        {
            get
            {
                TryGetValue(key, out object value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> entry in this)
            {
                parts.Add("(" + entry.Key?.GetType().Name + ")" + entry.Key + "=(" + entry.Value?.GetType().Name + ")" + entry.Value);
            }
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public class PhotonPeer
    {
        /// <summary>
        /// Registers a class or struct to travel in RPCs, properties and streams: it crosses as
        /// the code and the bytes the serialize method makes. False when the type or the code is
        /// registered already.
        /// </summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (customType == null || serializeMethod == null || constructor == null
                || Protocol.ByType.ContainsKey(customType) || Protocol.ByCode.ContainsKey(code))
            {
                return false;
            }
            var entry = new Protocol.CustomType { Type = customType, Code = code, Serialize = serializeMethod, Deserialize = constructor };
            Protocol.ByType[customType] = entry;
            Protocol.ByCode[code] = entry;
            return true;
        }
    }

    /// <summary>
    /// The value serializer: every value is a type tag byte and its little-endian payload.
    /// </summary>
    internal static class Protocol
    {
        internal sealed class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        internal static readonly Dictionary<Type, CustomType> ByType = new Dictionary<Type, CustomType>();
        internal static readonly Dictionary<byte, CustomType> ByCode = new Dictionary<byte, CustomType>();

        private const byte TNull = 0, TBool = 1, TByte = 2, TShort = 3, TInt = 4, TLong = 5, TFloat = 6, TDouble = 7,
            TString = 8, TVector2 = 9, TVector3 = 10, TQuaternion = 11, THashtable = 12, TObjectArray = 13,
            TArray = 14, TPlayer = 15, TCustom = 16, TBytes = 17;

        private static readonly Type[] Simple =
        {
            null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
            typeof(string), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Hashtable), typeof(object[]),
            null, typeof(Player),
        };

        public static byte[] Serialize(object value)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            Write(w, value);
            w.Flush();
            return stream.ToArray();
        }

        public static object Deserialize(byte[] data)
        {
            return data == null ? null : Read(new BinaryReader(new MemoryStream(data)));
        }

        private static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null:
                    w.Write(TNull);
                    return;
                case bool b:
                    w.Write(TBool);
                    w.Write(b);
                    return;
                case byte b:
                    w.Write(TByte);
                    w.Write(b);
                    return;
                case short s:
                    w.Write(TShort);
                    w.Write(s);
                    return;
                case int i:
                    w.Write(TInt);
                    w.Write(i);
                    return;
                case long l:
                    w.Write(TLong);
                    w.Write(l);
                    return;
                case float f:
                    w.Write(TFloat);
                    w.Write(f);
                    return;
                case double d:
                    w.Write(TDouble);
                    w.Write(d);
                    return;
                case string s:
                    w.Write(TString);
                    w.Write(s);
                    return;
                case Vector2 v:
                    w.Write(TVector2);
                    w.Write(v.x);
                    w.Write(v.y);
                    return;
                case Vector3 v:
                    w.Write(TVector3);
                    w.Write(v.x);
                    w.Write(v.y);
                    w.Write(v.z);
                    return;
                case Quaternion q:
                    w.Write(TQuaternion);
                    w.Write(q.x);
                    w.Write(q.y);
                    w.Write(q.z);
                    w.Write(q.w);
                    return;
                case Hashtable h:
                    w.Write(THashtable);
                    w.Write(h.Count);
                    foreach (KeyValuePair<object, object> entry in h)
                    {
                        Write(w, entry.Key);
                        Write(w, entry.Value);
                    }
                    return;
                case Player p:
                    w.Write(TPlayer);
                    w.Write(p.ActorNumber);
                    return;
                case byte[] bytes:
                    w.Write(TBytes);
                    w.Write(bytes.Length);
                    w.Write(bytes);
                    return;
                case Array array when array.GetType() == typeof(object[]):
                    w.Write(TObjectArray);
                    w.Write(array.Length);
                    foreach (object item in array)
                    {
                        Write(w, item);
                    }
                    return;
                case Array array when array.Rank == 1:
                    w.Write(TArray);
                    WriteElementType(w, array.GetType().GetElementType());
                    w.Write(array.Length);
                    foreach (object item in array)
                    {
                        Write(w, item);
                    }
                    return;
            }
            Type type = value.GetType();
            if (type.IsEnum)
            {
                Write(w, Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
                return;
            }
            if (ByType.TryGetValue(type, out CustomType custom))
            {
                w.Write(TCustom);
                w.Write(custom.Code);
                byte[] bytes = custom.Serialize(value) ?? new byte[0];
                w.Write(bytes.Length);
                w.Write(bytes);
                return;
            }
            // A Dictionary other than Hashtable throws here, unlike Photon, which serializes
            // dictionaries.
            throw new ArgumentException("Photon cannot serialize a value of type " + type.FullName
                + ": register it with PhotonPeer.RegisterType, or send bool, byte, short, int, long, float, double, string, "
                + "arrays of these, object[], Vector2, Vector3, Quaternion, Hashtable or Player.");
        }

        private static void WriteElementType(BinaryWriter w, Type type)
        {
            int tag = Array.IndexOf(Simple, type);
            if (tag > 0)
            {
                w.Write((byte)tag);
            }
            else if (ByType.TryGetValue(type, out CustomType custom))
            {
                w.Write(TCustom);
                w.Write(custom.Code);
            }
            else
            {
                throw new ArgumentException("Photon cannot serialize an array of " + type.FullName + ".");
            }
        }

        private static object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            switch (tag)
            {
                case TNull:
                    return null;
                case TBool:
                    return r.ReadBoolean();
                case TByte:
                    return r.ReadByte();
                case TShort:
                    return r.ReadInt16();
                case TInt:
                    return r.ReadInt32();
                case TLong:
                    return r.ReadInt64();
                case TFloat:
                    return r.ReadSingle();
                case TDouble:
                    return r.ReadDouble();
                case TString:
                    return r.ReadString();
                case TVector2:
                    return new Vector2(r.ReadSingle(), r.ReadSingle());
                case TVector3:
                    return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case TQuaternion:
                    return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case THashtable:
                {
                    int count = r.ReadInt32();
                    var table = new Hashtable(count);
                    for (int i = 0; i < count; i++)
                    {
                        object key = Read(r);
                        table[key] = Read(r);
                    }
                    return table;
                }
                case TPlayer:
                    return PhotonNetwork.PlayerByActor(r.ReadInt32());
                case TBytes:
                    return r.ReadBytes(r.ReadInt32());
                case TObjectArray:
                {
                    var items = new object[r.ReadInt32()];
                    for (int i = 0; i < items.Length; i++)
                    {
                        items[i] = Read(r);
                    }
                    return items;
                }
                case TArray:
                {
                    byte elementTag = r.ReadByte();
                    Type elementType = elementTag == TCustom ? CustomByCode(r.ReadByte()).Type : Simple[elementTag];
                    Array array = Array.CreateInstance(elementType, r.ReadInt32());
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(Read(r), i);
                    }
                    return array;
                }
                case TCustom:
                {
                    CustomType custom = CustomByCode(r.ReadByte());
                    return custom.Deserialize(r.ReadBytes(r.ReadInt32()));
                }
            }
            throw new InvalidDataException("Unknown Photon type tag " + tag + ".");
        }

        private static CustomType CustomByCode(byte code)
        {
            if (!ByCode.TryGetValue(code, out CustomType custom))
            {
                throw new InvalidDataException("Received a custom type with code " + code + " that is not registered here (PhotonPeer.RegisterType).");
            }
            return custom;
        }

        /// <summary>A Hashtable as the server keeps properties: (serialized key, serialized value) pairs.</summary>
        public static List<KeyValuePair<byte[], byte[]>> ToWire(Hashtable table)
        {
            var props = new List<KeyValuePair<byte[], byte[]>>();
            if (table != null)
            {
                foreach (KeyValuePair<object, object> entry in table)
                {
                    props.Add(new KeyValuePair<byte[], byte[]>(Serialize(entry.Key), Serialize(entry.Value)));
                }
            }
            return props;
        }

        public static Hashtable FromWire(List<KeyValuePair<byte[], byte[]>> props)
        {
            var table = new Hashtable(props.Count);
            foreach (KeyValuePair<byte[], byte[]> p in props)
            {
                table[Deserialize(p.Key)] = Deserialize(p.Value);
            }
            return table;
        }
    }
}
