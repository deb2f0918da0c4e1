// Stands in for the Photon wire protocol's framing: operation and event codes and the byte layout both ends share.
using System.Collections.Generic;
using System.IO;

namespace PhotonServer
{
    /// <summary>Operations a client sends; the first byte of every operation.</summary>
    public enum OpCode : byte
    {
        JoinLobby = 1,
        CreateRoom,
        JoinRoom,
        RejoinRoom,
        LeaveRoom,
        SetPlayerProperties,
        SetRoomOptions,
        SetNickName,
        RaiseEvent,
        RemoveCache,
        SetScene,
    }

    /// <summary>Events the server queues for a client; the first byte of every event.</summary>
    public enum EventCode : byte
    {
        Connected = 1,
        JoinedLobby,
        RoomList,
        CreateRoomFailed,
        JoinRoomFailed,
        JoinedRoom,
        LeftRoom,
        PlayerJoined,
        PlayerLeft,
        RoomOptions,
        PlayerProperties,
        NickName,
        Custom,
        Scene,
    }

    /// <summary>A room option a client changes with SetRoomOptions (option byte, int value; bools as 0/1).</summary>
    public enum RoomOption : byte
    {
        IsVisible = 0,
        PlayerTtl,
    }

    /// <summary>Who gets a raised event.</summary>
    public enum Receivers : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2,
        Actors = 3,
    }

    /// <summary>Return codes of failed create and join operations (the values Photon documents).</summary>
    public static class ReturnCode
    {
        public const short GameFull = 32765;
        public const short GameClosed = 32764;
        public const short GameIdAlreadyExists = 32766;
        public const short GameDoesNotExist = 32758;
        public const short JoinFailedPeerAlreadyJoined = 32750;
        public const short JoinFailedFoundInactiveJoiner = 32749;
        public const short JoinFailedWithRejoinerNotFound = 32748;
        public const short JoinFailedFoundActiveJoiner = 32746;
        public const short OperationNotAllowedInCurrentState = -3;
    }

    /// <summary>
    /// Little-endian layout helpers used by both ends: a blob is an int length (-1 for null) and
    /// its bytes; a property set is an int count of (key blob, value blob) pairs.
    /// </summary>
    public static class Wire
    {
        public static void WriteBlob(BinaryWriter w, byte[] data)
        {
            if (data == null)
            {
                w.Write(-1);
                return;
            }
            w.Write(data.Length);
            w.Write(data);
        }

        public static byte[] ReadBlob(BinaryReader r)
        {
            int length = r.ReadInt32();
            return length < 0 ? null : r.ReadBytes(length);
        }

        public static void WriteString(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null)
            {
                w.Write(s);
            }
        }

        public static string ReadString(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        public static void WriteProps(BinaryWriter w, IList<KeyValuePair<byte[], byte[]>> props)
        {
            w.Write(props.Count);
            foreach (KeyValuePair<byte[], byte[]> p in props)
            {
                WriteBlob(w, p.Key);
                WriteBlob(w, p.Value);
            }
        }

        public static List<KeyValuePair<byte[], byte[]>> ReadProps(BinaryReader r)
        {
            int count = r.ReadInt32();
            var props = new List<KeyValuePair<byte[], byte[]>>(count);
            for (int i = 0; i < count; i++)
            {
                byte[] key = ReadBlob(r);
                props.Add(new KeyValuePair<byte[], byte[]>(key, ReadBlob(r)));
            }
            return props;
        }

        public static void WriteInts(BinaryWriter w, int[] values)
        {
            w.Write(values == null ? 0 : values.Length);
            if (values != null)
            {
                foreach (int v in values)
                {
                    w.Write(v);
                }
            }
        }

        public static int[] ReadInts(BinaryReader r)
        {
            int[] values = new int[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = r.ReadInt32();
            }
            return values;
        }

        public static bool SameBytes(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return System.MemoryExtensions.SequenceEqual<byte>(a, b);
        }
    }
}
