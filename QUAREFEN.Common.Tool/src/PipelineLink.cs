/*
 * Links two processes over named pipes so each side can send byte payloads to the other.
 * ServiceStart accepts peers on a shared pipe name and ClientStart connects to it; the two sides
 * then swap 32-character IDs. Each side opens an outbound pipe named by its own ID and an inbound
 * pipe to the peer's, and both of these tasks share one wait handle to report success or failure.
 * Send frames a payload as a start marker line, Base64 lines and an end marker line, which the
 * reading task rebuilds and passes to the read callback.
 */
using QUAREFEN.Common.Tool.Enums;
using QUAREFEN.Common.Tool.Pipeline;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREFEN.Common.Tool;

/// <summary>
/// 创建双向管道连接
/// </summary>
public class PipelineLink
{
    /// <summary>
    /// 发送者
    /// </summary>
    public bool IsClient;

    /// <summary>
    /// 管道连接流池
    /// key为服务ID
    /// </summary>
    private readonly ConcurrentDictionary<string, StreamWriter> _Stream = new ConcurrentDictionary<string, StreamWriter>();

    /// <summary>
    /// 是否开启
    /// </summary>
    bool _IsStart = true;

    /// <summary>
    /// 处理读取数据委托
    /// key为服务ID
    /// </summary>
    Action<string, byte[]> _ReadHandle;

    /// <summary>
    /// 处理连接状态委托
    /// key为服务ID
    /// </summary>
    private Action<EStateType, string, string> _StateHandle;

    /// <summary>
    /// 构造
    /// </summary>
    public PipelineLink(Action<string, byte[]> readHandle, Action<EStateType, string, string> stateHandle)
    {
        // readHandle receives this side's ID and a whole payload, and stateHandle receives a
        // state, that ID and a message. IsClient must be set before a connection forms, because
        // the pipe tasks read it to decide which of them waits.
        _ReadHandle = readHandle;
        _StateHandle = stateHandle;
    }

    /// <summary>
    /// 向已经连接的流中发送数据
    /// </summary>
    /// <param name="sendID">管道连接的服务ID</param>
    /// <param name="data">数据</param>
    public void Send(string sendID, byte[] data)
    {
        // After Dispose, or after a client-side connection is removed, every send throws.
        if (!_IsStart)
        {
            throw new Exception("连接已被释放！");
        }
        int length = data.Length;
        string start = $"<start>{length}</start>";
        string end = $"<end>{length}</end>";

        SendData(sendID, start);
        // Each Base64 line carries at most 16777216 bytes. Example: 41943040 bytes gives
        // chunkCount 2 and mod 8388608, so two full lines and one short line are written between
        // the markers.
        int chunkSize = 16777216;
        //数据截断传输
        if (length > chunkSize)
        {
            int chunkCount = length / chunkSize;
            int mod = length % chunkSize;
            int lastIndex = 0;
            // One buffer serves every full chunk; each chunk is encoded before the next copy
            // overwrites it.
            byte[] chunk = new byte[chunkSize];

            for (int i = 0; i < chunkCount; i++)
            {
                lastIndex = i * chunkSize;
                Array.Copy(data, lastIndex, chunk, 0, chunkSize);
                SendData(sendID, Convert.ToBase64String(chunk));
            }
            //小于约定数据直接传输
            if (mod > 0)
            {
                byte[] lastChunk = new byte[mod];
                Array.Copy(data, chunkCount * chunkSize, lastChunk, 0, mod);
                SendData(sendID, Convert.ToBase64String(lastChunk));
            }
            SendData(sendID, end);
            return;
        }
        else
        {
            // Payloads up to the chunk size go out as one Base64 line; an empty payload writes an
            // empty line, which decodes to no bytes.
            SendData(sendID, start);
            SendData(sendID, Convert.ToBase64String(data));
            SendData(sendID, end);
        }
    }

    /// <summary>
    /// 向已经连接的流中写数据
    /// </summary>
    private void SendData(string sendID, string data)
    {
        lock (_Stream)
        {
            //是否包含已经连接的流
            if (_Stream.ContainsKey(sendID))
            {
                // An unknown ID is dropped without error, and a failed write removes that
                // connection and throws to the sender.
                try
                {
                    //成功 则推送到流
                    _Stream[sendID].WriteLine(data);
                    _Stream[sendID].Flush();
                }
                catch
                {
                    //失败 则移除连接
                    RemoveStream(sendID);
                    // The caller of Send still gets the exception, after the writer has been
                    // closed and removed.
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// 开启服务
    /// </summary>
    /// <param name="name">连接管道名称</param>
    public void ServiceStart(string name)
    {
        try
        {
            // The accept loop runs on its own task, so ServiceStart returns at once; the flag is
            // checked only before each new listener is made.
            Task.Factory.StartNew(() =>
            {
                while (_IsStart)
                {
                    NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream(name, PipeDirection.InOut);
                    namedPipeServerStream.WaitForConnection();
                    string cID = GetGuid();
                    // The single queued 1000 ms bounds how long the waiting task gives the other
                    // pipe to connect; the value stays false unless Set(true) is called.
                    ManualResetEventHandle<bool> eventHandle = new ManualResetEventHandle<bool>(1000);
                    // The outbound pipe named cID is opened before cID is sent, so the peer can
                    // connect as soon as it reads the ID.
                    CreateServer(cID, eventHandle);
                    byte[] idBytes = Encoding.UTF8.GetBytes(cID);
                    namedPipeServerStream.Write(idBytes, 0, idBytes.Length);
                    // GetGuid IDs are 32 hex characters, which is 32 bytes in UTF-8.
                    byte[] peerIdBytes = new byte[32];
                    namedPipeServerStream.Read(peerIdBytes, 0, 32);
                    string sID = Encoding.UTF8.GetString(peerIdBytes);
                    CreateClient(cID, sID, eventHandle);
                    namedPipeServerStream.Close();
                }
            });
        }
        catch (Exception ex) { throw ex; }
    }

    /// <summary>
    /// 启动客户端
    /// </summary>
    public void ClientStart(string name)
    {
        // The client mirrors ServiceStart: it reads the server's ID first, then sends its own.
        Task.Factory.StartNew(() =>
        {
            NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            namedPipeClientStream.Connect();
            byte[] peerIdBytes = new byte[32];
            // The client reads first because the server writes its ID first; swapping either order
            // would leave both sides blocked.
            namedPipeClientStream.Read(peerIdBytes, 0, 32);
            string sID = Encoding.UTF8.GetString(peerIdBytes);
            string cID = GetGuid();
            ManualResetEventHandle<bool> eventHandle = new ManualResetEventHandle<bool>(1000);
            CreateClient(cID, sID, eventHandle);
            byte[] buffer = Encoding.UTF8.GetBytes(cID);
            namedPipeClientStream.Write(buffer, 0, buffer.Length);
            CreateServer(cID, eventHandle);
            namedPipeClientStream.Flush();
            namedPipeClientStream.Close();
        });
    }

    /// <summary>
    /// 获取32位Guid
    /// </summary>
    private string GetGuid()
    {
        return Guid.NewGuid().ToString().Replace("-", "").ToUpper();
    }

    /// <summary>
    /// 创建服务端流
    /// </summary>
    private void CreateServer(string serviceID, ManualResetEventHandle<bool> eventHandle)
    {
        Task.Factory.StartNew(() =>
        {
            //创建服务端可推送管道
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(serviceID, PipeDirection.Out);
            //等待接受客户端请求的管道连接
            pipeServer.WaitForConnection();
            _Stream.TryAdd(serviceID, new StreamWriter(pipeServer));
            // One task on each side waits and the other signals: on a client this task waits, on a
            // server the inbound task does. If Set(true) comes first, the wait still runs its 1000
            // ms but reports success because the value is already true; if it never comes, the
            // link fails.
            if (IsClient)
            {
                eventHandle.WaitOne();
                //判断是否连接成功 不成功则抛出连接异常事件
                if (eventHandle.GetValue())
                {
                    _StateHandle?.Invoke(EStateType.LINK_SUCCESS, serviceID, "连接成功！");
                }
                else
                {
                    _StateHandle?.Invoke(EStateType.LINK_FAIL, serviceID, "连接失败！");
                    RemoveStream(serviceID);
                }
            }
            else
            {
                eventHandle.Set(true);
            }
        });
    }

    /// <summary>
    /// 移除连接
    /// </summary>
    public void RemoveStream(string serviceID)
    {
        // On a client instance, removing any connection turns the whole link off, so later Send
        // calls throw.
        if (IsClient) _IsStart = false;
        if (_Stream.TryRemove(serviceID, out StreamWriter? writer))
        {
            try
            {
                writer.Close();
            }
            catch { }
        }
    }

    /// <summary>
    /// 创建客户端
    /// </summary>
    private void CreateClient(string serviceID, string clientID, ManualResetEventHandle<bool> eventHandle)
    {
        Task.Factory.StartNew(() =>
        {
            //创建客户端可接受管道
            NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", clientID, PipeDirection.In);
            //请求管道连接
            pipeClient.Connect();
            // Mirrors CreateServer: a server's inbound task waits, and a client's signals success.
            if (!IsClient)
            {
                eventHandle.WaitOne();
                //判断是否连接成功 不成功则抛出连接异常事件
                if (eventHandle.GetValue())
                {
                    _StateHandle?.Invoke(EStateType.LINK_SUCCESS, serviceID, "连接成功！");
                }
                else
                {
                    _StateHandle?.Invoke(EStateType.LINK_FAIL, serviceID, "连接失败！");
                    RemoveStream(serviceID);
                }
            }
            else
            {
                eventHandle.Set(true);
            }

            //获取管道返回流
            using StreamReader stream = new StreamReader(pipeClient);
            // Holds the bytes decoded since the last start marker; only a start marker clears it.
            string line = "";
            List<byte> list = new List<byte>();
            while ((line = stream.ReadLine()) != null)
            {
                //读取管道传输的消息
                Regex start = new Regex(@"<start>(.*?)</start>");
                //开始节点包 则开始新包读取
                if (start.Match(line).Success)
                {
                    list.Clear();
                    continue;
                }
                //结束节点包 则抛出数据事件
                Regex end = new Regex(@"<end>(.*?)</end>");
                if (end.Match(line).Success)
                {
                    // The payload is passed under this side's own ID, not the peer's.
                    _ReadHandle?.Invoke(serviceID, list.ToArray()); //触发事件
                    continue;
                }
                //数据包 则继续循环读取 直到读取到结束包
                list.AddRange(Convert.FromBase64String(line));
            }
            // ReadLine returns null once the peer closes its outbound pipe; the shut state is
            // reported and this side's writer is removed too.
            _StateHandle?.Invoke(EStateType.PIPELINE_HAS_SHUT, serviceID, "连接管道已被关闭！");
            RemoveStream(serviceID);
        });
    }

    /// <summary>
    /// 释放连接
    /// </summary>
    public void Dispose()
    {
        // Clearing the flag makes Send throw and stops the accept loop at its next check; then
        // every pooled writer is closed.
        _IsStart = false;
        foreach (var item in _Stream.Keys)
        {
            try
            {
                _Stream.TryRemove(item, out StreamWriter writer);
                writer.Close();
            }
            catch { }
        }
    }

    /// <summary>
    /// 推送数据包
    /// </summary>
    public void SendPipelineMessage(int funCode, string[] args, string sendId)
    {
        PipelineMessage pipelineMessage = new PipelineMessage();
        pipelineMessage.FunCode = funCode;
        pipelineMessage.Args.AddRange(args);
        // Example: funCode 3 with args ["a"] becomes {"FunCode":3,"Args":["a"]}, sent as UTF-8
        // bytes.
        string str = JsonConvert.SerializeObject(pipelineMessage);
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        Send(sendId, bytes);
    }

    /// <summary>
    /// 析构
    /// </summary>
    ~PipelineLink()
    {
        // Repeats the cleanup of Dispose for a link that was never disposed.
        _IsStart = false;
        foreach (var item in _Stream.Keys)
        {
            try
            {
                _Stream.TryRemove(item, out StreamWriter writer);
                writer.Close();
            }
            catch { }
        }
    }

    /// <summary>
    /// 数据包
    /// </summary>
    private class DataPack
    {
        public string ServiceID { get; set; }

        public string Data { get; set; }
    }
}
