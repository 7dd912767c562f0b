// Stand-in for UnityEngine.Networking.NetworkWriter/NetworkReader: little-endian bytes, 7-bit packed uints, length-prefixed UTF-8 strings.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(ms, Encoding.UTF8); }
        public byte[] ToArray() => ms.ToArray();

        public void Write(bool v) => w.Write(v);
        public void Write(byte v) => w.Write(v);
        public void Write(short v) => w.Write(v);
        public void Write(ushort v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        public void Write(string v) => w.Write(v ?? "");
        public void Write(Vector2 v) { Write(v.x); Write(v.y); }
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(Quaternion v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(NetworkInstanceId v) => WritePackedUInt32(v.Value);
        public void Write(GameObject v)
        {
            var ni = v ? v.GetComponent<NetworkIdentity>() : null;
            Write(ni != null ? ni.netId : NetworkInstanceId.Zero);
        }
        public void WritePackedUInt32(uint v)
        {
            // Seven bits per byte, low bits first: 300 gives 0xAC 0x02. UNet's own packing differs
            // (one byte up to 240), so these bytes don't match real UNet messages.
            for (; v >= 0x80; v >>= 7) w.Write((byte)(v | 0x80));
            w.Write((byte)v);
        }
        public void WriteBytesFull(byte[] v)
        {
            // The length is a packed uint here; UNet writes it as a ushort.
            WritePackedUInt32(v == null ? 0 : (uint)v.Length);
            if (v != null) w.Write(v);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public bool ReadBoolean() => r.ReadBoolean();
        public byte ReadByte() => r.ReadByte();
        public short ReadInt16() => r.ReadInt16();
        public ushort ReadUInt16() => r.ReadUInt16();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public float ReadSingle() => r.ReadSingle();
        public string ReadString() => r.ReadString();
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() => NetworkServer.FindLocalObject(ReadNetworkId());
        public uint ReadPackedUInt32()
        {
            uint v = 0;
            for (int s = 0; ; s += 7)
            {
                byte b = r.ReadByte();
                v |= (uint)(b & 0x7f) << s;
                if (b < 0x80) return v;
            }
        }
        public byte[] ReadBytesAndSize()
        {
            uint n = ReadPackedUInt32();
            return n == 0 ? null : r.ReadBytes((int)n);
        }
    }
}
