// Stand-in for Valheim's networking (ZNet, ZRoutedRpc, ZPackage): one process that is server and client.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static bool m_isServer = true;
    private double m_netTime = 2000.0;

    private void Awake() => instance = this;
    private void Update() => m_netTime += Time.deltaTime;
    public bool IsServer() => m_isServer;
    public double GetTimeSeconds() => m_netTime;
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, System.Action<long, object>> m_functions = new Dictionary<string, System.Action<long, object>>();

    public ZRoutedRpc(bool server) => instance = this;

    public void Register<T>(string name, System.Action<long, T> f) => m_functions[name] = (sender, arg) => f(sender, (T)arg);

    // Only this peer exists: a call to it or to everybody runs at once, any other peer is not there.
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        long self = ZDOMan.GetSessionID();
        if (targetPeerID != self && targetPeerID != Everybody || !m_functions.TryGetValue(methodName, out var f)) return;
        // Only the first parameter reaches the handler here, while Valheim packs every parameter
        // and hands them all to the registered handler.
        object arg = parameters.Length > 0 ? parameters[0] : null;
        f(self, arg is ZPackage pkg ? new ZPackage(pkg.GetArray()) : arg);
    }

    public long GetServerPeerID() => ZNet.m_isServer ? ZDOMan.GetSessionID() : ZDOMan.GetSessionID() + 1;
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public void Write(Vector3 v3) { Write(v3.x); Write(v3.y); Write(v3.z); }

    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    public byte[] GetArray() => m_stream.ToArray();
}
