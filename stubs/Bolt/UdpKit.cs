// Stand-in for Photon Bolt's UdpKit types (packets, end points, sessions, maps). Bolt itself cannot be had
// here; this plain replacement carries the same members the game scripts call, over loopback TCP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Bolt;

namespace UdpKit
{
    /// <summary>A byte buffer written and read in the same order; the only form in which tokens and state cross.</summary>
    public class UdpPacket
    {
        readonly MemoryStream stream;
        readonly BinaryWriter writer;
        readonly BinaryReader reader;

        public UdpPacket() : this(new MemoryStream()) { }
        public UdpPacket(byte[] data) : this(new MemoryStream(data)) { }
        UdpPacket(MemoryStream s) { stream = s; writer = new BinaryWriter(s, Encoding.UTF8); reader = new BinaryReader(s, Encoding.UTF8); }

        /// <summary>
        /// Each value is written in whole bytes through BinaryWriter, with no bit-count overloads,
        /// whereas UdpKit's packet packs values bit by bit.
        /// </summary>
        public void WriteInt(int v) { writer.Write(v); }
        public int ReadInt() { return reader.ReadInt32(); }
        public void WriteFloat(float v) { writer.Write(v); }
        public float ReadFloat() { return reader.ReadSingle(); }
        public void WriteULong(ulong v) { writer.Write(v); }
        public ulong ReadULong() { return reader.ReadUInt64(); }
        public void WriteBool(bool v) { writer.Write(v); }
        public bool ReadBool() { return reader.ReadBoolean(); }
        public void WriteString(string v) { writer.Write(v ?? ""); }
        public string ReadString() { return reader.ReadString(); }

        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public struct UdpEndPoint : IEquatable<UdpEndPoint>
    {
        public readonly string Address;
        public readonly int Port;
        public UdpEndPoint(string address, int port) { Address = address; Port = port; }
        public bool Equals(UdpEndPoint o) { return Address == o.Address && Port == o.Port; }
        public override string ToString() { return Address + ":" + Port; }
    }

    /// <summary>A published game session, as the session list shows it.</summary>
    public class UdpSession
    {
        public Guid Id { get; internal set; }
        public string HostName { get; internal set; }
        public int ConnectionsCurrent { get; internal set; }
        public int ConnectionsMax { get; internal set; }
        internal UdpEndPoint EndPoint;
        internal IProtocolToken Token;

        public IProtocolToken GetProtocolToken() { return Token; }

        internal byte[] Serialize()
        {
            var p = new UdpPacket();
            p.WriteString(Id.ToString()); p.WriteString(HostName);
            p.WriteString(EndPoint.Address); p.WriteInt(EndPoint.Port);
            p.WriteInt(ConnectionsCurrent); p.WriteInt(ConnectionsMax);
            BoltNetwork.WriteToken(p, Token);
            return p.ToArray();
        }

        internal static UdpSession Deserialize(byte[] data)
        {
            var p = new UdpPacket(data);
            var s = new UdpSession { Id = Guid.Parse(p.ReadString()), HostName = p.ReadString() };
            s.EndPoint = new UdpEndPoint(p.ReadString(), p.ReadInt());
            s.ConnectionsCurrent = p.ReadInt(); s.ConnectionsMax = p.ReadInt();
            s.Token = BoltNetwork.ReadToken(p);
            return s;
        }
    }

    public class Map<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        readonly Dictionary<K, V> items = new Dictionary<K, V>();
        public int Count { get { return items.Count; } }
        public V this[K key] { get { return items[key]; } internal set { items[key] = value; } }
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
