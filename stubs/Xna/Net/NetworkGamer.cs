// Stand-in for XNA Framework 3.x: network gamers and the packets they send through the in-process session server.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    [Flags]
    public enum SendDataOptions
    {
        ReliableInOrder = 3
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal readonly List<byte[]> Outgoing = new List<byte[]>();
        internal readonly Queue<KeyValuePair<NetworkGamer, byte[]>> Incoming = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(string gamertag)
            : base(gamertag)
        {
        }

        public bool IsDataAvailable
        {
            get { return Incoming.Count > 0; }
        }

        // Takes what was written; the session's next Update sends it to the other gamers.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // SendData ignores the options in this stub: every packet goes through in-process
            // queues and arrives in order. In XNA the options choose whether delivery is reliable
            // and ordered.
            Outgoing.Add(data.TakeData());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = Incoming.Dequeue();
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        internal byte[] TakeData()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
