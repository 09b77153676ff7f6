using System.Collections.Concurrent;

namespace QUAREFEN.Common.Tool;

/// <summary>
/// 手动事件程序，达到等待的目的
/// </summary>
public class ManualResetEventHandle<T>
{
    /// <summary>
    /// 手动事件
    /// </summary>
    private readonly ManualResetEvent _ManualResetEvent = new ManualResetEvent(false);

    /// <summary>
    /// 是否在等待
    /// </summary>
    public bool IsWaitOne { get; set; }

    /// <summary>
    /// 数据
    /// </summary>
    T? _Data;

    /// <summary>
    /// 等待时间队列
    /// </summary>
    private readonly ConcurrentQueue<int> _AwaitTimes = new ConcurrentQueue<int>();


    /// <summary>
    /// 等待的时间
    /// </summary>
    int Awaittimes { get; set; }

    /// <summary>
    /// 是否等待结束
    /// </summary>
    public bool IsWaitOutTime = false;

    /// <summary>
    /// 当前等待的标记
    /// </summary>
    private object _Wait = new object();

    /// <summary>
    /// 构造元素
    /// </summary>
    public ManualResetEventHandle(int awaittimes)
    {
        // The constructor's time is queued once, so a plain WaitOne sleeps that long before
        // releasing.
        _AwaitTimes.Enqueue(awaittimes);
        Awaittimes = awaittimes;
    }

    /// <summary>
    /// 构造元素
    /// </summary>
    public ManualResetEventHandle(T t, int awaittimes)
    {
        _AwaitTimes.Enqueue(awaittimes);
        Awaittimes = awaittimes;
        _Data = t;
    }

    /// <summary>
    /// 获取值
    /// </summary>
    public T? GetValue()
    {
        return _Data;
    }

    /// <summary>
    /// 添加等待时间
    /// </summary>
    public void AddAwaitTimes(int times)
    {
        // A time queued while a wait is running extends that wait; AddAwaitTimes() re-queues the
        // constructor's time.
        _AwaitTimes.Enqueue(times);
    }

    /// <summary>
    /// 添加等待事件的时间
    /// </summary>
    public void AddAwaitTimes()
    {
        _AwaitTimes.Enqueue(Awaittimes);
    }

    /// <summary>
    /// 设置并发的对象 线程安全
    /// </summary>
    public void SetData(T? t)
    {
        _Data = t;
    }

    /// <summary>
    /// 设置手动事件
    /// </summary>
    public void Set(T? t)
    {
        // Stores the value, then releases a thread blocked in WaitOne without waiting for the
        // queued times, so the woken thread reads the new value; a new mark stops that wait's
        // timer task.
        _Data = t;
        lock (_AwaitTimes) _Wait = new object();
        _ManualResetEvent.Set();
        IsWaitOne = false;
    }

    /// <summary>
    /// 设置手动等待
    /// </summary>
    public void WaitOne()
    {
        // The flags are set and the event reset before the timer task starts, so other threads see
        // a wait in progress and a task that ends at once still releases this wait.
        IsWaitOne = true;
        IsWaitOutTime = false;
        _ManualResetEvent.Reset();
        // The timer task sleeps through every queued time, including ones added while it sleeps,
        // then marks the wait as timed out and releases it, so the woken thread sees the flags.
        // Once Set or a later wait replaces its mark, it stops without taking times or releasing.
        object wait = _Wait = new object();
        Task.Factory.StartNew(() =>
        {
            while (wait == _Wait)
            {
                if (!_AwaitTimes.TryDequeue(out int times)) break;
                Thread.Sleep(times);
            }
            lock (_AwaitTimes)
            {
                if (wait != _Wait) return;
                IsWaitOne = false;
                IsWaitOutTime = true;
                _ManualResetEvent.Set();
            }
        });
        _ManualResetEvent.WaitOne();
    }

    /// <summary>
    /// 释放
    /// </summary>
    ~ManualResetEventHandle()
    {
        IsWaitOne = false;
        IsWaitOutTime = true;
        _ManualResetEvent.Dispose();
        _AwaitTimes.TryDequeue(out int times);
    }
}
