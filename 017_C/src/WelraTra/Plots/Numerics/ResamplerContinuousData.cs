/*
 * Buffers raw multichannel sample packets and keeps a min/max reduced series for each channel,
 * sized to the plot width. AddDataPackage trims old packets, stores the new one and folds its
 * samples into per-channel buckets. Whenever a bucket holds resamplingRatio samples, it emits one
 * point carrying the bucket's minimum and maximum, scaled by the AD step factor. ResampleSignal
 * recomputes the ratio from the requested range, rate and width: if the ratio or the sampling
 * period changed, every buffered packet is resampled again; otherwise the cached points are
 * reused. One lock guards all state, and nested calls re-enter it on the same thread.
 */
namespace WelraTra.Plots.Numerics
{
  using Helper.Extensions;
  using Branelor.DataStream;
  using CaldaNor;
  using C5;
  using Series;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  internal class ResamplerContinuousData : IResamplerContinuousData
  {
    private readonly Object syncRoot = new Object();

    private Dictionary<Int32, Bucket> buckets;
    private IQueue<RawDataPacket<Int32>> dataPackageQueue;
    private Dictionary<Int32, IQueue<ResamplePoint>> resampledChannels;

    private ResamplingType resamplingType;
    private Int32 resamplingRatio;
    private Double samplingPeriod;
    private Double microUnitsPerADStep;

    private Int64 bufferLengthInMicroSecs;

    public readonly Decimal BufferLengthRatio = 1.0M;

    public ResamplerContinuousData(List<Int32> activeChannelIDs, ResamplingType resamplingType, Decimal adcSamplingRateInKHz, Double signalViewportWidth, Int32 resampleCacheSize, Decimal adcStepFactor = 1)
    {
      buckets           = new Dictionary<Int32, Bucket>();
      dataPackageQueue  = new CircularQueue<RawDataPacket<Int32>>();
      resampledChannels = new Dictionary<Int32, IQueue<ResamplePoint>>();

      foreach (var id in activeChannelIDs)
      {
        buckets[id]           = new Bucket();
        resampledChannels[id] = new CircularQueue<ResamplePoint>(resampleCacheSize);
      }

      this.resamplingType        = resamplingType;
      // The initial ratio is the viewport width rounded up, with a floor of 1: 799.2 gives 800 and
      // 0.5 gives 1; ResampleSignal replaces it later.
      this.resamplingRatio       = signalViewportWidth < 1 ? 1 : (Int32)Math.Ceiling(signalViewportWidth);
      this.samplingPeriod        = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(adcSamplingRateInKHz);
      this.microUnitsPerADStep   = (Double)adcStepFactor;

      this.BufferLength          = 1;
    }

    /// <summary>
    /// Returns whether the cached points still fit the view, and also stores the new samplingPeriod
    /// and resamplingRatio, so it must run before any resampling that should use them.
    /// </summary>
    private Boolean SignalViewportUnchanged(Int64Range tickRange, Decimal samplingRate, Double signalViewportWidth)
    {
      // Sampling periods closer than this are treated as equal, so rounding noise does not force a
      // full rebuild.
      const Double oneOverSamplingPeriodInMicroSecs = 0.01;

      var unchanged = true;

      if (Math.Abs(samplingPeriod - CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate)) > oneOverSamplingPeriodInMicroSecs)
      {
        unchanged = false;
        samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate);
      }

      Int64  timeRange   = (tickRange.UpperBound - tickRange.LowerBound + 1);
      // Example: a range spanning 2,000,000 ticks at rate 1000 over 500 pixels gives 2 * 1000 /
      // 500 = 4 samples per point, so the ratio is 4; results below 1 become 1.
      Double samplesLeft = (timeRange / 1000000.0) * (Double)samplingRate / signalViewportWidth;
      Int32  ratio       = samplesLeft < 1 ? 1 : (Int32)Math.Ceiling(samplesLeft);

      if (resamplingRatio != ratio)
      {
        unchanged = false;
        resamplingRatio = ratio;
      }

      return unchanged;
    }

    public void Clear()
    {
      lock(syncRoot)
      {
        dataPackageQueue.Clear();

        foreach(var kvp in resampledChannels)
        {
          kvp.Value.Clear();
        }
      }
    }

    public Boolean IsEmpty()
    {
      lock (syncRoot)
      {
        return dataPackageQueue.IsEmpty;
      }
    }

    public Int32 Count()
    {
      lock(syncRoot)
      {
        var count = dataPackageQueue.Count;
        if (count == 0)
        {
          return 0;
        }

        // Multiplies the packet count by the length of the first channel's data in the oldest
        // packet, which treats all packets as that size: 10 packets of 256 samples give 2560.
        return count * dataPackageQueue[0].Data.First().Value.Data.Count();
      }
    }

    public void AddDataPackage(RawDataPacket<Int32> dataPackage)
    {
      lock (syncRoot)
      {
        // Drops packets that start at or before the new packet's start minus the buffer length:
        // with a 1,000,000 buffer and From 5,000,000, packets starting at 4,000,000 or earlier are
        // removed; a negative limit removes nothing.
        var minTick = dataPackage.From - bufferLengthInMicroSecs;
        RemoveElements(minTick);
        dataPackageQueue.Enqueue(dataPackage);
        // Resampling immediately keeps the point cache in step with the packet queue, so
        // ResampleSignal can often return cached points.
        ResampleData(dataPackage);
      }
    }

    public List<RawDataPacket<Int32>> GetAllBufferedDataPackages()
    {
      var dataPacks = new List<RawDataPacket<Int32>>();

      lock (syncRoot)
      {
        dataPackageQueue.Apply(dataPacks.Add);
      }

      return dataPacks;
    }

    private void ResampleData(RawDataPacket<Int32> With)
    {
      foreach (var id in With.Data.Keys)
      {
        if (resampledChannels.ContainsKey(id))
        {
          ResampleChannel(With.Data[id].Data, resampledChannels[id], With.From, buckets[id]);
        }
      }
    }

    private void ResampleChannel(Int32[] Data, IQueue<ResamplePoint> resampled, Int64 startTick, Bucket bucket)
    {
      for (var i = 0; i < Data.Count(); ++i)
      {
        var value = Data[i];
        // Buckets carry over between packets, so one group of resamplingRatio samples may span a
        // packet boundary.
        bucket.Minimum = Math.Min(bucket.Minimum, value);
        bucket.Maximum = Math.Max(bucket.Maximum, value);
        bucket.CurrentBucketCount++;
        if (bucket.CurrentBucketCount == resamplingRatio)
        {
          // The tick is the packet start plus the index of the bucket's last sample times the
          // sampling period: with From 1,000, period 100 and i 3, the tick is 1,300.
          var range = new ResamplePoint()
          {
            tick = startTick + (Int64)(i * samplingPeriod),
            yMin = bucket.Minimum * microUnitsPerADStep,
            yMax = bucket.Maximum * microUnitsPerADStep,
          };
          resampled.Enqueue(range);
          // At most one old point is dropped per new point, and only when the head lies more than
          // a buffer length behind the newest tick.
          if (resampled[0].tick < range.tick - bufferLengthInMicroSecs)
          {
            resampled.Dequeue();
          }

          bucket.ResetBucket();
        }
      }
    }

    private void RemoveAllBefore(Int64Range tickRange)
    {
      lock (syncRoot)
      {
        // Packets that end at or before the lower bound are outside the view and are discarded
        // before the rebuild.
        while ((dataPackageQueue.Count > 0) && (dataPackageQueue[0].To <= tickRange.LowerBound))
        {
          dataPackageQueue.Dequeue();
        }

        if (dataPackageQueue.Count == 0)
        {
          return;
        }

        // For each channel in the oldest remaining packet, the cached points and the bucket are
        // reset, and all remaining packets are reduced again with the current ratio and period.
        foreach (var key in dataPackageQueue[0].Data.Keys)
        {
          if (resampledChannels.ContainsKey(key))
          {
            resampledChannels[key].Clear();
            buckets[key].ResetBucket();

            for(var i = 0; i < dataPackageQueue.Count && i < dataPackageQueue.Count; ++i)
            {
              var dataPack = dataPackageQueue[i];
              ResampleChannel(dataPack.Data[key].Data, resampledChannels[key], dataPack.From, buckets[key]);
            }
          }
        }
      }
    }

    public IChannelPointSeries ResampleSignal(Int64Range tickRange, ResamplingType resamplingType, Decimal samplingRate, Double channelViewportWidth, Decimal adcStepFactor = 1.0M)
    {
      lock (syncRoot)
      {
        var viewportWidth = (int)Math.Floor(channelViewportWidth);
        microUnitsPerADStep = (Double)adcStepFactor;
        // The viewport check always runs first because it stores the new ratio and period; a
        // different resampling type also sends the call down the rebuild path.
        if(this.SignalViewportUnchanged(tickRange, samplingRate, viewportWidth) && 
          (this.resamplingType == resamplingType))
        {
          // Viewport did not change
          RemoveElements(tickRange.LowerBound);
          return CollectBucketValues(tickRange, viewportWidth);
        }

        RemoveAllBefore(tickRange);
        return CollectBucketValues(tickRange, viewportWidth);
      }
    }

    private void RemoveElements(Int64 fromTick)
    {
      if (fromTick < 0)
      {
        return;
      }

      lock (syncRoot)
      {
        while (dataPackageQueue.Count > 0 && dataPackageQueue[0].From <= fromTick)
        {
          dataPackageQueue.Dequeue();
        }
      }
    }

    private ChannelPointSeries CollectBucketValues(Int64Range tickRange, Int32 channelViewportWidth)
    {
      var resamples = new ChannelPointSeries(new List<Int32>(buckets.Keys), channelViewportWidth);
      lock (syncRoot)
      {
        foreach(var kvp in resampledChannels)
        {
          // Points before the range are dequeued for good, and copying stops at the first point
          // past the upper bound, so point ticks must be in ascending order.
          while(kvp.Value.Count > 0 && kvp.Value[0].Tick < tickRange.LowerBound)
          {
            kvp.Value.Dequeue();
          }

          for (var i = 0; i < kvp.Value.Count; ++i)
          {
            var p = kvp.Value[i];
            if (p.Tick > tickRange.UpperBound)
            {
              break;
            }
            resamples.AddPointToChannel(kvp.Key, p);
          }
        }
      }
      return resamples;
    }

    #region SignalResampled

    public event EventHandler SignalResampled;

    protected void OnSignalResampled()
    {
      SignalResampled?.Invoke(this, new EventArgs());
    }

    #endregion SignalResampled

    #region BufferLength

    public Int64 XMin
    {
      get
      {
        lock (syncRoot)
        {
          // An empty buffer reports 0 here and in XMax.
          if (this.dataPackageQueue.Count == 0)
          {
            return 0;
          }

          return this.dataPackageQueue[0].From;
        }
      }
    }

    public Int64 XMax
    {
      get
      {
        lock (syncRoot)
        {
          var count = this.dataPackageQueue.Count;
          if (count == 0)
          {
            return 0;
          }

          return this.dataPackageQueue[count - 1].To;
        }
      }
    }

    public Decimal BufferLength
    {
      get
      {
        return this.bufferLengthInMicroSecs / 1000000m;
      }
      set
      {
        this.bufferLengthInMicroSecs = (Int64)(value * this.BufferLengthRatio * 1000000m);
      }
    }

    #endregion BufferLength
  }
}
