using System;
using System.Collections.Generic;

using static BetaScreen.Analysis.PropertySpikeDetector;

namespace BetaScreen.Analysis {
  /// <summary>
  ///   Spike detection algorithm processing data and determing its threshold.
  /// 
  ///   Two passes: first determine statistics on the provided data then analyse the data
  ///   Three-state state machine for spike detection: below threshold, above threshold, retracing
  /// </summary>
  public class SpikeDetector {
    #region ---------- public  ------------------------------------------------

    #region .........  EventArgs  ..............................................

    /// <summary>
    ///   EventArgs providing notifications of the spike analysis.
    /// </summary>
    public class AnalysisEventArgs : EventArgs {
      private readonly int        _id;
      private readonly List<Spike> _newSpikes;
      private readonly long       _analysisTo;

      public int                ID          { get { return _id; } }
      /// <summary>
      ///   Collection of newly detected spikes since the last notification.
      /// </summary>
      public List<Spike>        NewSpikes   { get { return _newSpikes; } }
      /// <summary>
      ///   Timestamp (time after start of measurement) until which data has
      ///   been analysed.
      /// </summary>
      /// <remarks>Unit is defined by the creator of the events.</remarks>
      public long               AnalysisTo  { get { return _analysisTo; } }


      /// <summary>
      /// The list is stored as given. FinishThisBurst passes a copy because it clears its own list
      /// right after raising the event.
      /// </summary>
      public AnalysisEventArgs(int id, List<Spike> newSpikes, long analysisTo) {
        _id         = id;
        _newSpikes  = newSpikes;
        _analysisTo = analysisTo;
      }
    }


    /// <summary>
    ///   Event args providing new threshold values after analysing a number of channel signals.
    /// </summary>
    public class ThresholdEventArgs : EventArgs {
      private readonly int _id;
      private readonly int _thresholRising;
      private readonly int _thresholFalling;

      public int ID { get { return _id; } }
      public int ThresholdRising { get { return _thresholRising; } }
      public int ThresholFalling { get { return _thresholFalling; } }


      public ThresholdEventArgs(int id, int thresholRising, int thresholFalling) {
        _id = id;
        _thresholRising = thresholRising;
        _thresholFalling = thresholFalling;
      }
    }

    #endregion

    /// <summary>
    /// Notifications of new spikes for the channel, providing all spikes 
    /// detected since last notification.
    /// </summary>
    public event Action<AnalysisEventArgs> EvtAnalysis;

    /// <summary>
    /// Notifies of new Threshold data, based on a group of channels.
    /// </summary>
    public event Action<ThresholdEventArgs> EvtThresholds;

    public int               ID       { get { return _id; } }
    public PropertySpikeDetector Settings { get { return _settings; } }
    public ResultsChannel    Results  { get { return _results; } }


    /// <summary>
    ///   Prepare the algorithm for analysis.
    ///   Has to be called every time beffore AddData after any change
    ///   of the settings.
    /// </summary>
    public void StartAnalysis() {
      // Ignored while already in control, so a reset only happens after Finish. _amplitudeLast
      // starts at 0, so the first analysed sample is tested for a crossing against 0. Old
      // thresholds are kept, but no analysis runs until the new first pass has recomputed them.
      if(!_isInControl) {
        _dataBuffer.Clear();
        _dataFrom = -1;
        _dataTo = -1;
        _spikes.Clear();
        _spikeTPastSpikeNotification = -1;
        _spikeTLastVisit = -1;
        _amplitudeLast = 0;
        _tLastSpike = long.MinValue;
        _inFirstPass = true;
        _observationWindow.Reset();
        _isInControl = true;
      }
    }


    /// <summary>
    ///   Announce the start of an experiment.
    ///   Has to be called in before AddData.
    /// </summary>
    public void StartExperiment() {
      // Has no effect before StartAnalysis. Stored spikes are cleared only on the first call of an
      // experiment; bursts and statistics are kept.
      if(!_isInControl) {
        return;
      }

      if (!_usingFeatureExpLoging) {
        Results.Reset(true, false, false);
      }
      _usingFeatureExpLoging = true;
    }


    /// <summary>
    ///   Announce the end of an experiment.
    /// </summary>
    public void FinishExperiment() {
      if(!_usingFeatureExpLoging) {
        return;
      }
      _usingFeatureExpLoging = false;
    }


    /// <summary>
    ///   Add acquired data to the spike detection algorithm.
    /// </summary>
    public void AddData(int[] data, long dataFrom, long dataTo) {
      // _dataFrom marks the first sample of the buffered blocks and is set only while the buffer
      // is empty (-1). _dataTo always follows the newest block.
      if(_dataFrom == -1) {
        _dataFrom = dataFrom;
      }

      _dataTo = dataTo;
      _dataBuffer.Add(data);
      EvaluateThresholds();

      // Spikes are handed out once at least NotificationInterval of recording time has been
      // analysed past the last notification. Nothing is sent during the first pass.
      if(!_inFirstPass           &&
         Settings.NotificationInterval <= _spikeTLastVisit - _spikeTPastSpikeNotification) {
        FinishThisBurst();
      }
    }



    #endregion -------- public  ------------------------------------------------

    #region ---------- impl.  -------------------------------------------------

    private readonly int _id;

    private readonly PropertySpikeDetector _settings;

    private readonly ResultsChannel _results;


    // Collection of data sent for analysis until current analysis 
    // ends sucessfully.
    // Buffer collection length is the maximum distance in sample 
    // points between spike start and spike end.
    // Required because on long spikes, e.g. Spike travels from 
    // negative side of baseline to positive side.
    private List< int[] > _dataBuffer = new List<int[]>();
    // Time of first sample in dataBuffer
    long _dataFrom = -1;
    // time of last sample in dataBuffer
    long _dataTo = -1;


    // list of spikes detected since last notification
    private List<Spike> _spikes = new List<Spike>();

    // Time of last spike notification in recording time
    long _spikeTPastSpikeNotification = -1;
    // Time of most recent spike analysed.
    long _spikeTLastVisit = -1;


    long                        _tLastSpike = long.MinValue;
    private DescriptiveStatistics _observationWindow = new DescriptiveStatistics();
    bool                        _inFirstPass           = true;

    private int?               _amplitudeLast;
    private int?               _thresholdRising;
    private int?               _thresholdFalling;
    bool                        _usingFeatureExpLoging = false;
    bool                        _isInControl = false;


    public SpikeDetector(int id, PropertySpikeDetector settings, ResultsChannel results) {
      _id = id;
      _settings = settings;
      _results = results;
      // recallibrate if settings change
      Settings.EvtAlgorithmSettingsChanged += SettingsHaveChanged;
    }


    /// <summary>
    /// Acts only outside an analysis. During one, RecalcThresholds runs on every data block anyway
    /// and picks up the new factor there.
    /// </summary>
    private void SettingsHaveChanged() {
      if(!_isInControl)    {
        RecalcThresholds();
      }
    }


    /// <summary>
    /// StdDevFactor is in hundredths of a standard deviation. Example: mean 10, deviation 4 and
    /// factor 250 give 10 ± 2.5 × 4, so thresholds 20 and 0. Halves round away from zero. The event
    /// fires only on the first result or when either value changes.
    /// </summary>
    private void RecalcThresholds() {
      if(_inFirstPass) {
        return;
      }

      int thresholdRising   = (int)Math.Round(_observationWindow.Mean +  Settings.StdDevFactor / 100.0 * _observationWindow.StandardDeviation, MidpointRounding.AwayFromZero);
      int thresholdFalling  = (int)Math.Round(_observationWindow.Mean  - Settings.StdDevFactor / 100.0 * _observationWindow.StandardDeviation, MidpointRounding.AwayFromZero);

      bool thresholdsChanged = !_thresholdRising.HasValue || !_thresholdFalling.HasValue ||
                               (_thresholdRising.Value != thresholdRising) ||
                               (_thresholdFalling.Value != thresholdFalling);
      if(thresholdsChanged) {
        _thresholdRising = thresholdRising;
        _thresholdFalling = thresholdFalling;
        EvtThresholds?.Invoke(new ThresholdEventArgs(ID, _thresholdRising.Value, _thresholdFalling.Value));
      }
    }


    private void EvaluateThresholds() {
      // First pass: nothing is measured until the buffered span covers MeasureTime. Samples then
      // feed the observation window until Tick × count reaches MeasureTime. Example: Tick 100 and
      // MeasureTime 1000 stop after 10 samples.
      if(_inFirstPass) {
        long tNow = _dataTo - _dataFrom;
        long tMeasureTime = Settings.MeasureTime;
        if (tNow >= tMeasureTime) {
          foreach(var ch in _dataBuffer) {
            for (int idx = 0; idx < ch.Length; ++idx) {
              int val = ch[idx];
              _observationWindow.Add(val);
              if (Settings.Tick * _observationWindow.Count >= Settings.MeasureTime) {
                _inFirstPass = false;
                break;
              }
            }

            if (!_inFirstPass) {
              break;
            }
          }
        }
      }
      RecalcThresholds();

      // The buffer is not cleared during the first pass, so the samples used for calibration are
      // analysed right after, in the same call.
      if(!_inFirstPass && _dataBuffer.Count > 0 && _thresholdRising.HasValue && _thresholdFalling.HasValue) {
        if(_spikeTPastSpikeNotification == -1) {
          // spike parameters do not exist because this is the first spike
          _spikeTPastSpikeNotification = _dataFrom;
          _spikeTLastVisit = _dataFrom;
        }

        int cntCh = 0;

        foreach(var ch in _dataBuffer) {

          for (int idx = 0; idx < ch.Length; ++idx) {
            int amplitude = ch[idx];
            if (_amplitudeLast.HasValue) {
              // cntCh counts samples across all buffered blocks, so timestamps assume the blocks
              // are contiguous at Tick spacing from _dataFrom.
              long tNow = _dataFrom + Settings.Tick * cntCh;


              ///
              /// Spike Algorithm, Phase 1
              /// ========================
              /// 
              ///  If Threshold is crossed and no spike exists yet
              ///     create a new spike instance
              ///  
              bool spikeCreated = IsAnyThresholdCrossed(_currSpike, _amplitudeLast.Value, amplitude, 
                      _thresholdRising.Value, _thresholdFalling.Value, Settings.Target);
              // A spike opens only when none is open. _currSpike persists across data blocks, so a
              // spike may span several AddData calls.
              if (spikeCreated) {
                _currSpike = new Spike();
                _currSpike.ChannelID = ID;
                _currSpike.Amplitude = amplitude;
                _currSpike.TimeStamp = tNow;
              }

              // is a most negative/most positive value in possibly falling edge
              if(IsMostNegativeOrPositive(_currSpike, amplitude, 
                                            _thresholdRising.Value, _thresholdFalling.Value)) {
                _currSpike.Amplitude = amplitude;
                _currSpike.TimeStamp = tNow;     // time where amplitude is highest
              }

              ///
              /// Spike Algorithm, Phase 2
              /// ========================
              ///    Falling Egde of the spike will seperate subsequent 
              ///    negative and positive part
              /// 
              if (!spikeCreated && IsSpikeCompleted(_currSpike, _amplitudeLast.Value, amplitude, 
                      _thresholdRising.Value, _thresholdFalling.Value)) {
                // Excluding the opening sample keeps a spike from closing on the crossing that
                // started it. Peak time must lie strictly more than DeadTime after the last
                // accepted spike, and rejected spikes do not move _tLastSpike. Starting from
                // long.MinValue lets the first spike pass when DeadTime is not negative.
                if(_currSpike.TimeStamp > _tLastSpike + Settings.DeadTime) {
                  // detected valid spike, deep copy because spike instance is reused
                  Spike newSpike = new Spike();
                  newSpike.DeepCopy(_currSpike);
                  _spikes.Add(newSpike);
                  _tLastSpike = _currSpike.TimeStamp;
                }
                _currSpike = null;
              }

              // _spikeTLastVisit advances only while no spike is open, so a notification never
              // reports past an unfinished spike.
              if (_currSpike == null) {
                _spikeTLastVisit = tNow;
              }
            }

            // Spike Algorithm, Phase 3: prepare for next loop

            cntCh++;
            _amplitudeLast = amplitude;
          }
        }

        // The buffer and its times reset after each analysed batch, but _currSpike and
        // _amplitudeLast carry over to the next one.
        _dataBuffer.Clear();

        _dataFrom = -1;
        _dataTo = -1;
      }
    }


    private Spike _currSpike;

    /// <summary>
    /// Opens a spike only when none is open. A rising crossing counts unless the target is
    /// Negative, a falling crossing unless the target is Positive.
    /// </summary>
    private bool IsAnyThresholdCrossed(Spike aSpikeCandidateAccum, int amplitudeLast, int amplitude, int thresholdRising, int thresholdFalling, PropertySpikeDetector.enTarget target) {
      Spike spikeCurrent = aSpikeCandidateAccum;
      if(spikeCurrent == null) {
        if (WasThresholdCrossed(amplitudeLast, amplitude, thresholdRising, thresholdFalling)) {
          if (amplitude > thresholdRising && (target != enTarget.Negative)) {
            // detected positive threshold crossing
            return true;
          }
          else if (amplitude < thresholdFalling) {
            // detected negative threshold crossing
            return target != enTarget.Positive;
          }
        }
      }

      return false;
    }



    // amplitude exceeds the amplitude of the current spike candidate in its direction
    private bool IsMostNegativeOrPositive(Spike aSpikeCandidateAccum, int aAmplitudeCurrent, int aThresholdRising, int aThresholdFalling) {
      // The direction comes from the candidate's stored amplitude, which lies above the rising or
      // below the falling threshold.
      if(aSpikeCandidateAccum != null) {
        int spikeAccAmplitude = aSpikeCandidateAccum.Amplitude;
        if (spikeAccAmplitude > aThresholdRising && aAmplitudeCurrent > spikeAccAmplitude) {
          return true;
        }
        if (spikeAccAmplitude < aThresholdFalling) {
          return aAmplitudeCurrent < spikeAccAmplitude;
        }
      }

      return false;
    }


    /// <summary>
    /// A spike closes on any new crossing in either direction, or when the sample is back within
    /// the thresholds, both bounds inclusive.
    /// </summary>
    private bool IsSpikeCompleted(Spike aSpikeCandidateAccum, int aAmplitudeLast, int aAmplitudeCurrent, int aThresholdRising, int aThresholdFalling) {
      return aSpikeCandidateAccum != null && (WasThresholdCrossed(aAmplitudeLast, aAmplitudeCurrent, aThresholdRising, aThresholdFalling)
                                              || (aThresholdFalling <= aAmplitudeCurrent && aAmplitudeCurrent <= aThresholdRising));   // retraced between the thresholds
    }



    /// <summary>
    /// The previous sample may sit on a threshold, but the current one must lie strictly beyond it.
    /// Example with rising threshold 30: 30 to 31 crosses, 29 to 30 does not.
    /// </summary>
    private bool WasThresholdCrossed(int aAmplitudeLast, int aAmplitudeCurrent, int aThresholdRising, int aThresholdFalling) {
      // rising slope passing the rising threshold
      if (aAmplitudeLast <= aThresholdRising && aThresholdRising < aAmplitudeCurrent) return true;
      // falling slope passing the falling threshold
      if (aAmplitudeLast >= aThresholdFalling && aThresholdFalling > aAmplitudeCurrent) return true;

      return false;
    }


    /// <summary>
    /// Flushes the spikes collected since the last notification. They are stored in Results only
    /// during an experiment. The event fires every time, even with no spikes, and reports analysis
    /// up to _spikeTLastVisit.
    /// </summary>
    private void FinishThisBurst() {
      if (_usingFeatureExpLoging) {
        int numSpikesBurst = _spikes.Count;
        if (numSpikesBurst > 0) {
          Results.Spikes.AddRange(_spikes);
        }
      }

      // notify other other algorithm implementations about detected spikes
      EvtAnalysis?.Invoke(new AnalysisEventArgs(ID, new List<Spike>(_spikes), _spikeTLastVisit));
      _spikeTPastSpikeNotification = _spikeTLastVisit;

      _spikes.Clear();
    }


    /// <summary>
    /// Bring spike detector into defined state. This function has to be called
    /// before the first data is given and after the last data is given.
    /// </summary>
    public void Finish() {
      // If no sample was analysed, the notification times are set to 0, so the final event reports
      // AnalysisTo 0. Clearing _isInControl lets the next StartAnalysis reset state.
      if (_spikeTPastSpikeNotification == -1) {
        _spikeTPastSpikeNotification = 0;
        _spikeTLastVisit = 0;
      }
      FinishThisBurst();
      if(_usingFeatureExpLoging) {
        FinishExperiment();
      }
      _isInControl = false;
    }

    #endregion -------- impl.  -------------------------------------------------
  }
}
