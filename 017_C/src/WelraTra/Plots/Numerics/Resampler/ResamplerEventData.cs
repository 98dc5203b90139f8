/*
 * Keeps a sliding window of event time stamps for each channel and returns the part that falls
 * inside a requested tick range. Each active channel has its own queue. AddEventTimeStamps fills
 * the queues after dropping entries older than the buffer length behind the caller's current tick.
 * ResampleSignal trims entries below the range and copies the rest out as zero-valued points. One
 * lock guards all queue access, and trimming and range cutting look only at queue heads, so each
 * channel's stamps are expected in ascending order.
 */
namespace WelraTra.Plots.Numerics.Resampler
{
  using C5;
  using Series;
  using System;
  using System.Collections.Generic;

  internal class ResamplerEventData : IResamplerEventData
  {
    private readonly Object syncRoot = new Object();

    private Dictionary<Int32, IQueue<Int64>> eventTimeStamps;
    private Int64 bufferLengthInMicroSecs;

    public readonly Decimal BufferLengthRatio = 1.0M;

    public ResamplerEventData(List<Int32> activeChannelIDs)
    {
      eventTimeStamps = new Dictionary<Int32, IQueue<Int64>>();

      foreach (var id in activeChannelIDs)
      {
        eventTimeStamps[id] = new CircularQueue<Int64>();
      }

      this.BufferLength = 1;
    }

    #region BufferLength

    /// <summary>
    /// Earliest buffered stamp across channels, read from each queue head; returns Int64.MaxValue
    /// when every queue is empty.
    /// </summary>
    public Int64 XMin
    {
      get
      {
        lock (syncRoot)
        {
          var min = Int64.MaxValue;

          foreach(var kvp in eventTimeStamps)
          {
            if ((kvp.Value.Count > 0) && (min > kvp.Value[0]))
            {
              min = kvp.Value[0];
            }
          }

          return min;
        }
      }
    }

    /// <summary>
    /// Latest buffered stamp across channels, read from each queue tail; returns Int64.MinValue
    /// when every queue is empty.
    /// </summary>
    public Int64 XMax
    {
      get
      {
        lock (syncRoot)
        {
          var max = Int64.MinValue;

          foreach (var kvp in eventTimeStamps)
          {
            if ((kvp.Value.Count > 0) && (max < kvp.Value[kvp.Value.Count - 1]))
            {
              max = kvp.Value[kvp.Value.Count - 1];
            }
          }

          return max;
        }
      }
    }

    public Decimal BufferLength
    {
      get
      {
        return this.bufferLengthInMicroSecs/1000000m;
      }
      set
      {
        // Stored in micro-units and scaled by BufferLengthRatio, so the constructor's value of 1
        // gives 1,000,000.
        this.bufferLengthInMicroSecs = (Int64)(value * this.BufferLengthRatio * 1000000m);
      }
    }

    #endregion BufferLength

    public void AddEventTimeStamps(Dictionary<Int32, List<Int64>> timeStamps, Int64 currentTick)
    {
      lock (syncRoot)
      {
        // With a buffer of 1,000,000 and currentTick 3,500,000, stamps below 2,500,000 are dropped
        // before the new ones are appended; a negative limit removes nothing.
        var minTick = currentTick - bufferLengthInMicroSecs;
        RemoveElements(minTick);

        foreach (var kvp in timeStamps)
        {
          // Stamps for channels not passed to the constructor are ignored.
          if (eventTimeStamps.ContainsKey(kvp.Key))
          {
            foreach (var tick in kvp.Value)
            {
              eventTimeStamps[kvp.Key].Enqueue(tick);
            }
          }
        }
      }
    }

    public Dictionary<Int32, List<Int64>> GetAllBufferedEventTimeStamps()
    {
      var events    = new Dictionary<Int32, List<Int64>>();

      lock (syncRoot)
      {
        if (eventTimeStamps.Count == 0)
        {
          return events;
        }

        foreach (var kvp in eventTimeStamps)
        {
          events[kvp.Key] = new List<Int64>();
          // Each queue is copied into a new list, so the caller can keep the result after the lock
          // is released.
          events[kvp.Key].AddRange(kvp.Value);
        }

        return events;
      }
    }

    private void RemoveElements(Int64 fromTick)
    {
      if (fromTick < 0)
      {
        return;
      }

      foreach (var kvp in eventTimeStamps)
      {
        var queue = kvp.Value;
        while (queue.Count > 0 && queue[0] < fromTick)
        {
          var item = queue.Dequeue();
        }
      }
    }

    public IChannelPointSeries ResampleSignal(Int64Range tickRange, Double channelViewportWidth)
    {
      var resamples = new ChannelPointSeries(new List<Int32>(eventTimeStamps.Keys), 1);

      lock (syncRoot)
      {
        foreach (var kvp in eventTimeStamps)
        {
          // Stamps below the range are dequeued for good, so a later call with an earlier lower
          // bound cannot get them back.
          while(kvp.Value.Count > 0 && kvp.Value[0] < tickRange.LowerBound)
          {
            kvp.Value.Dequeue();
          }

          for (var i = 0; i < kvp.Value.Count; ++i)
          {
            // Events carry no amplitude, so each point gets 0 for both y values; the loop stops at
            // the first stamp past the upper bound.
            var p = new ResamplePoint(kvp.Value[i], 0, 0);
            if (p.Tick > tickRange.UpperBound)
            {
              break;
            }
            resamples.AddPointToChannel(kvp.Key, p);
          }
        }

        return resamples;
      }
    }

    public void Clear()
    {
      lock (syncRoot)
      {
        foreach (var kvp in eventTimeStamps)
        {
          kvp.Value.Clear();
        }
      }
    }

    public Boolean IsEmpty()
    {
      lock (syncRoot)
      {
        foreach (var kvp in eventTimeStamps)
        {
          if (kvp.Value.IsEmpty == false)
          {
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Reports the length of the fullest channel queue, not the total over all channels.
    /// </summary>
    public Int32 Count()
    {
      lock (syncRoot)
      {
        var res = 0;
        foreach (var kvp in eventTimeStamps)
        {
          if (kvp.Value.Count > res)
          {
            res = kvp.Value.Count;
          }
        }

        return res;
      }
    }
  }
}
