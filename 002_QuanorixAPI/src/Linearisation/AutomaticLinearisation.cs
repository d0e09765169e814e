/*
 * Runs an automatic linearisation of the encoder against a reference encoder, in continuous mode
 * (a polling thread reads one measurement about every 10 ms) or in triggered mode (the board
 * raises an event per point, and a ReadABI task signals the end). Start saves the index settings,
 * prepares the LUT and registers, and measures a start position when no index is connected. It
 * then launches the chosen mode. Both paths turn raw counts into reference and encoder positions,
 * check the travel direction with a moving average of count deltas, and queue each point as a task
 * that clusters it and updates Progress. At the end the tasks are awaited, the encoder is stopped
 * and the index settings are restored; for a new linearisation the LUT is calculated and written
 * to chip RAM. Status is shared across threads: moving it to FINISHING or CANCELING ends the
 * polling loop.
 */
using galverex.Collections;
using galverex.Log;
using Quanorix.API.Definitions;
using Quanorix.API.Exceptions;
using Quanorix.API.Hardware;
using Quanorix.API.Product;
using Quanorix.API.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Quanorix.API.Linearisation.LinearisationConfiguration;

namespace Quanorix.API.Linearisation
{
	public class AutomaticLinearisation : LinearisationBase
	{
		#region fields

		#region private

		/// <summary>
		/// Number of count deltas _dirAvg holds; the continuous direction check only runs once the
		/// buffer is this full.
		/// </summary>
		private static readonly int DIRnSPEED_FILTER_SIZE = 10;

		/// <summary>
		/// Index position bytes from entries 17 and 18, saved by Start and written back by
		/// restoreIndexSettings.
		/// </summary>
		private byte[] _oldIndexPosition = { byte.MaxValue, byte.MaxValue };
		private bool _oldResetUponIndex;

		/// <summary>
		/// Reference count at the first accepted triggered point; later triggered reference
		/// positions are measured from it.
		/// </summary>
		private int _refStartCount;
		/// <summary>
		/// Encoder count origin from GetInitialPosition when no index is connected, otherwise 0;
		/// the polling loop subtracts it from ABCounter.
		/// </summary>
		private int _quanorixNoIndexStartCount;
		private int _lastQuanorixCount = int.MaxValue;
		private int _lastRefCount = int.MaxValue;
		/// <summary>
		/// Offset subtracted from every reference position so the run starts near zero; negative
		/// runs shift it by Repetitions periods.
		/// </summary>
		private double _absRefStartPosition;
		/// <summary>
		/// NaN until a first point is processed; the triggered speed check is skipped while it is
		/// NaN.
		/// </summary>
		private double _lastAbsRefPos;

		/// <summary>
		/// Zero means no previous point, so the first point only sets the "last" values and adds no
		/// measurement. Continuous mode stores sample timestamps here, triggered mode stores
		/// DateTime.Now ticks.
		/// </summary>
		private long _lastTick;
		private long _firstTick;
		/// <summary>
		/// Written by each measurement task; together with _firstTick and _lastTick it gives the
		/// average speed checked after a continuous run.
		/// </summary>
		private double _traveledDistance;
		private int _repetitions;
		/// <summary>
		/// Current period number, stepped at each index crossing; in continuous mode it extends
		/// ABCounter to an absolute count.
		/// </summary>
		private int _repetition;
		/// <summary>
		/// Reference units per count: the resolution for a Scale, 360 divided by it for a
		/// Codewheel.
		/// </summary>
		private double _refEncoderRes;

		private int _indexValue = int.MaxValue;

		private Thread _dataPollThread;

		/// <summary>
		/// Queued measurement-point tasks, awaited before the LUT is calculated. In triggered mode
		/// their count also decides whether a direction mismatch flips Invert or fails the run.
		/// </summary>
		private List<Task> _tasks = new List<Task>();
		private CircularBuffer<double> _dirAvg = new CircularBuffer<double>(DIRnSPEED_FILTER_SIZE);
		#endregion
		#endregion

		#region constructor
		#endregion

		#region public

		/// <summary>
		/// Status stays STARTING if the goal is unknown, becomes CANCELED if the mode is unknown,
		/// and ends at READY once the mode is launched.
		/// </summary>
		public override void Start()
		{
			Status = LinearisationStatus.STARTING;
			Result.Configuration = InterfaceBoard.Instance.ActiveConfiguration;

			// Clears state from any earlier run.
			_lastAbsRefPos = double.NaN;
			_absRefStartPosition = 0;
			_lastTick = 0;
			_repetitions = 0;
			_lastQuanorixCount = int.MaxValue;
			_dirAvg.Clear();

			// The index settings are read before anything below writes them, so
			// restoreIndexSettings can put them back.
			_oldResetUponIndex = InterfaceBoard.Instance.ResetUponIndex;
			_oldIndexPosition[0] = EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[17].RAMData;
			_oldIndexPosition[1] = EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[18].RAMData;

			MeasurementClusters.Clear();

			switch (Configuration.Goal)
			{
				case GoalEnum.NEW_LINEARISATION:
				{
					var defaultLut = new EncoderLUT(ConfigurationLocation.RAM);
					// The default LUT is copied only if the RAM LUT differs from it.
					if (!EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.LUT.Equals(defaultLut))
						EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.LUT.CopyFrom(defaultLut);
					EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[17].RAMData = 0;
					EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[18].RAMData = 0;
					break;
				}

				case GoalEnum.VERIFICATION:
					break;

				default:
					return;
			}

			// if it is an IT sensor and index is not connected, set the ResetCode register the "ResetWithoutIndex" bit
			if (EncoderManager.Instance.ActiveProduct.Code.IsITSensor && Configuration.IndexConnection == IndexConnectionEnum.NOT_CONNECTED)
				EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[6].RAMData = 0xFD;

			_quanorixNoIndexStartCount = 0;
			// Without an index, the encoder's resting position is measured and used as the count
			// origin, and the board must not reset on index.
			if (Configuration.IndexConnection == IndexConnectionEnum.NOT_CONNECTED)
			{
				Status = LinearisationStatus.INITIALPOSITION;
				_quanorixNoIndexStartCount = GetInitialPosition();
				// GetInitialPosition may fail and cancel; the run then stops here with the index
				// settings put back.
				if (Status != LinearisationStatus.INITIALPOSITION) { restoreIndexSettings(); return; }
				InterfaceBoard.Instance.ResetUponIndex = false;
			}
			else
			{
				InterfaceBoard.Instance.ResetUponIndex = true;
			}

			// Direction is decided later from the first movement, by the event handler or the
			// polling thread.
			Configuration.Direction = LinearisationDirectionEnum.UNDEFINED;

			switch (Configuration.Mode)
			{
				case ModeEnum.CONTINUOUS:
				{
					InterfaceBoard.Instance.MeasurementMode = MeasurementModeEnum.NORMAL;
					_repetitions = Configuration.Repetitions;
					try
					{
						InterfaceBoard.Instance.StartRAM();
					}
					catch (AssistException e)
					{
						Logger.Error(e);
						throw;
					}

					_dataPollThread = new Thread(dataPollingFun);
					_dataPollThread.Start();

					break;
				}

				case ModeEnum.TRIGGERED:
				{
					try
					{
						InterfaceBoard.Instance.MeasurementMode = MeasurementModeEnum.TRIGGERED;
						// The handler is subscribed before StartRAM is called.
						InterfaceBoard.Instance.NewTriggeredMeasurementPointReceived += Board_NewTriggeredMeasurementPointReceived;

						InterfaceBoard.Instance.StartRAM();

						_repetitions = Configuration.Repetitions + 1;

						// Requests _repetitions × IndexCount points; e.g. Repetitions 2 gives 3 ×
						// 4096 = 12288 for IndexCount 4096. The continuation runs
						// triggeredMeasurementFinished on a pool thread.
						InterfaceBoard.Instance.ReadABI((ushort)(_repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount)).ContinueWith(x =>
						{
							triggeredMeasurementFinished(x.Result);
						});
					}
					catch (AssistException)
					{
						throw;
					}

					break;
				}

				default:
				{
					Status = LinearisationStatus.CANCELED;
					return;
				}
			}

			Status = LinearisationStatus.READY;
		}

		/// <summary>
		/// Handles one triggered point. Item1 is the encoder count, Item2 the reference count, and
		/// Item3 a code compared with 6 and 1.
		/// </summary>
		void Board_NewTriggeredMeasurementPointReceived(object sender, EventArgs e)
		{
			var pointArgs = e as Communication.HIDCommunication.TriggeredMeasurementPointReceivedEventArgs;

			switch (Status)
			{
				case LinearisationStatus.READY:

					// Until a point with code 6 arrives, points are ignored. That point fixes the
					// reference and encoder origins and sets Direction to POSITIVE for now. The
					// offset becomes 0 because Item2 equals _refStartCount here.
					if (Configuration.Direction == LinearisationDirectionEnum.UNDEFINED)
					{
						if (pointArgs.Value.Item3 != 6) break;
						Configuration.Direction = LinearisationDirectionEnum.POSITIVE;

						_refStartCount = pointArgs.Value.Item2;

						if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Scale)
							_refEncoderRes = InterfaceBoard.Instance.ReferenceEncoderResolution;
						else if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Codewheel)
							_refEncoderRes = 360.0 / InterfaceBoard.Instance.ReferenceEncoderResolution;

						_absRefStartPosition = (pointArgs.Value.Item2 - _refStartCount) * _refEncoderRes;

						_indexValue = pointArgs.Value.Item1;

						_repetition = 0;

						// the current default configuration works for the posive direction also with the invert parameter
						Configuration.Invert = false;

						_dirAvg.Clear();
						break;
					}
          else
					{
						// On the next point, code 1 switches to NEGATIVE, starting _repetition at
						// Repetitions - 1 and shifting the offset back by Repetitions periods. Any
						// code then moves to ONGOING, and this same point is processed there.
						if (pointArgs.Value.Item3 == 1)
						{
							Configuration.Direction = LinearisationDirectionEnum.NEGATIVE;

							_repetition = Configuration.Repetitions - 1;

							_absRefStartPosition -= Configuration.Repetitions * EncoderManager.Instance.DefaultActiveChip.MemoryMap.ConfigurationRAM.Core.PeriodLength;
						}

						Status = LinearisationStatus.ONGOING;
						goto case LinearisationStatus.ONGOING;
					}

				case LinearisationStatus.ONGOING:
				{
					// E.g. 200 counts past the start at 0.01 units per count with a zero offset
					// gives 2.0; Invert flips the sign.
					double refPos = ((Configuration.Invert ? -1 : 1) * (pointArgs.Value.Item2 - _refStartCount) * _refEncoderRes - _absRefStartPosition);
					if (pointArgs.Value.Item3 == 6)
					{
						if (Configuration.Direction == LinearisationDirectionEnum.POSITIVE)
							_repetition++;
						else
							_repetition--;
					}

					int index;
					double quanorixPosDisplayUnit;
					if (Configuration.Direction == LinearisationDirectionEnum.POSITIVE)
					{
						index = pointArgs.Value.Item1 - _indexValue;
					}
					else
					{
						// Negative runs count back from the far end: Repetitions 2, IndexCount
						// 4096 and Item1 - _indexValue = 100 give 8192 - 100 = 8092.
						index = Configuration.Repetitions * (EncoderManager.Instance.DefaultActiveChip?.MemoryMap?.ConfigurationRAM?.Core?.IndexCount ?? 0) - (pointArgs.Value.Item1 - _indexValue);
					}

					if (_lastTick != 0)
					{
						// Reference count delta; its averaged sign must match Direction, or the
						// opposite sign when Invert is set.
						_dirAvg.Write(pointArgs.Value.Item2 - _lastRefCount);

						var avg = _dirAvg.Average();
						// detect changes of the direction during the linearization
						// this code checks, that no definition has changed during the linearization
						if (!Configuration.Invert && (Configuration.Direction == LinearisationDirectionEnum.NEGATIVE && avg > 0 ||
													  Configuration.Direction == LinearisationDirectionEnum.POSITIVE && avg < 0) ||
						    Configuration.Invert && (Configuration.Direction == LinearisationDirectionEnum.NEGATIVE && avg < 0 ||
												     Configuration.Direction == LinearisationDirectionEnum.POSITIVE && avg > 0))
						{
							// A mismatch while at most one task is queued sets Invert and
							// recomputes refPos; later mismatches fail the run. The break only
							// leaves the switch, so Progress is still updated below.
							if (_tasks.Count <= 1)
							{
								Configuration.Invert = true;
								refPos = ((Configuration.Invert ? -1 : 1) * (pointArgs.Value.Item2 - _refStartCount) * _refEncoderRes - _absRefStartPosition);
							}
							else
							{
								Result.Message = "Direction of linearisation inconsistent. Keep direction one a linearisation has been started.";
								Result.Status = ResultStatus.Failed;
								_cancel();
								break;
							}
						}


						if (!double.IsNaN(_lastAbsRefPos))
						{
							// Reference travel divided by the expected travel (PeriodLength /
							// IndexCount per count × count step). E.g. 0.1 per count, a step of 1
							// and a reference move of 0.35 give 3.5, so the run aborts.
							var refDistance = Math.Abs(_lastRefCount - pointArgs.Value.Item2) * _refEncoderRes;
							var acceptedDistancePerStep = EncoderManager.Instance.DefaultActiveChip?.MemoryMap?.ConfigurationRAM?.Core?.PeriodLength / EncoderManager.Instance.DefaultActiveChip?.MemoryMap?.ConfigurationRAM?.Core?.IndexCount * Math.Abs(index - _lastQuanorixCount);
							if (refDistance / acceptedDistancePerStep > 3)
							{
								Result.Message = "Speed too high for linearisation. Missed point(s) during triggered linearisation. Aborting.";
								Result.Status = ResultStatus.Failed;
								_cancel();
								break;
							}

							// Only updated from the second point on, once _lastAbsRefPos is no
							// longer NaN.
							_lastQuanorixCount = index;
						}
					}

					quanorixPosDisplayUnit = InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(index);

					if (_lastTick != 0)
					{
						_tasks.Add(addMeasurmentPointAsync(refPos, quanorixPosDisplayUnit));
					}

					_lastAbsRefPos = refPos;
					_lastRefCount = pointArgs.Value.Item2;
					_lastTick = DateTime.Now.Ticks;
					break;
				}
			}

			// Fraction of requested points seen; e.g. Item1 12287 of 12288 gives 1.0 and moves
			// ONGOING to FINISHING.
			Progress = Math.Abs((double)(pointArgs.Value.Item1 + 1) / (_repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount));
			if (Progress >= 1)
			{
				stop();
			}
		}

		/// <summary>
		/// Runs when ReadABI completes. It unsubscribes first so no new tasks are queued, then
		/// waits for all queued tasks. A missing communicator while stopping is only logged as a
		/// warning.
		/// </summary>
		private void triggeredMeasurementFinished(CommandResult res)
		{
			InterfaceBoard.Instance.NewTriggeredMeasurementPointReceived -= Board_NewTriggeredMeasurementPointReceived;
			Task.WaitAll(_tasks.ToArray());

			try
			{
				InterfaceBoard.Instance.StopEncoder();
				restoreIndexSettings();
			}
			catch (AssistNoCumminicatorException e)
			{
				Logger.Warning($"While stopping triggered linearisation: {e}");
			}

			// Relies on enum order: any status below CANCELING counts as not canceled, so
			// FINISHING leads to DONE.
			if (Status < LinearisationStatus.CANCELING)
			{
				if (Configuration.Goal == GoalEnum.NEW_LINEARISATION)
				{
					var lut = CalculateLUT();
					EncoderManager.Instance.DefaultActiveChip?.MemoryMap?.ConfigurationRAM?.LUT.CopyFrom(lut);
				}


				Result.Status = ResultStatus.Success;
				Status = LinearisationStatus.DONE;
				Stop();
			}
			else
			{
				Status = LinearisationStatus.CANCELED;
				Stop();
			}
		}

		// Restores the index reset, the index position bytes and the reset code that Start changed,
		// in every outcome of the run.
		private void restoreIndexSettings()
		{
			InterfaceBoard.Instance.ResetUponIndex = _oldResetUponIndex;
			EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[17].RAMData = _oldIndexPosition[0];
			EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[18].RAMData = _oldIndexPosition[1];
			// Entry 6 is not saved by Start; it is set to 255 whatever Start wrote.
			EncoderManager.Instance.DefaultActiveChip.MemoryMap.RAMConfigEntries[6].RAMData = 255;
		}

		/// <summary>
		/// Only ONGOING moves to FINISHING; in any other state the call does nothing, so repeated
		/// calls are harmless.
		/// </summary>
		private void stop()
		{
			if (Status == LinearisationStatus.ONGOING) Status = LinearisationStatus.FINISHING;
		}

		public override void Cancel()
		{
			// Sets the abort message and cancels; does nothing when there is no board instance.
			if (InterfaceBoard.Instance != null)
			{
				if (Configuration.Mode == ModeEnum.TRIGGERED) Result.Message = "Linearisation aborted.";
				else Result.Message = "Linearisation Aborted.";
				_cancel();
			}
		}

		/// <summary>
		/// CANCELING is set first so the polling loop exits, and Join waits for the thread before
		/// the encoder is stopped.
		/// </summary>
		private void _cancel()
		{
			Status = LinearisationStatus.CANCELING;
			if (_dataPollThread != null) _dataPollThread.Join();
			InterfaceBoard.Instance.StopEncoder();

			Status = LinearisationStatus.CANCELED;
		}

		#endregion

		#region private

		/// <summary>
		/// Builds the point on a pool thread. Positive runs take |encoder position| as travelled
		/// distance; negative runs measure it from the far end. E.g. Repetitions 2, PeriodLength
		/// 360 and position 540 give 180, and continuous Progress 0.25. When Progress reaches 1,
		/// stop is called and this point is not clustered.
		/// </summary>
		private async Task addMeasurmentPointAsync(double refPos, double quanorixPos)
		{
			await Task.Factory.StartNew(() =>
			{
				var mp = new LinearisationMeasurementPoint(refPos, quanorixPos);
				if (Configuration.Direction == LinearisationDirectionEnum.POSITIVE) _traveledDistance = Math.Abs(mp.QuanorixPosition);
				else _traveledDistance = Math.Abs((_repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.PeriodLength) - mp.QuanorixPosition);

				double totalDistance = _repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.PeriodLength;

				if (Configuration.Mode == ModeEnum.CONTINUOUS)
				{
					Progress = _traveledDistance / totalDistance;

					if (Progress >= 1.0)
					{
						stop();
						return;
					}
				}

				clusterMeasurementPoint(mp);
			});
		}

		/// <summary>
		/// Loops until Status reaches FINISHING or later, reading one measurement per pass. While
		/// Direction is undefined it detects the direction. While READY it fixes the reference
		/// origin at the first index change. While ONGOING it queues points. Afterwards it finishes
		/// the run.
		/// </summary>
		private void dataPollingFun()
		{
			_firstTick = 0;
			_lastTick = 0;
			_indexValue = 0;
			_tasks.Clear();

			// int.MinValue marks that no earlier sample exists.
			var lastRefCount = int.MinValue;
			var lastPosCount = int.MinValue;
			Configuration.Invert = false;

			var refCounts = new List<double>();

			var stw1 = new Stopwatch();

			var firstLoop = true;

			while (Status < LinearisationStatus.FINISHING)
			{
				if (InterfaceBoard.Instance?.ActiveConfiguration != null)
				{
					stw1.Restart();

					var counterResult = InterfaceBoard.Instance.ReadSingleMeasurement() as CounterResult;

					if (Configuration.IndexConnection == IndexConnectionEnum.NOT_CONNECTED && Configuration.Direction != LinearisationDirectionEnum.UNDEFINED)
					{
						// this is needed to have a smooth transition from movements before this linearisation
						if (Configuration.Direction == LinearisationDirectionEnum.POSITIVE)
						{
							// Subtracts the start offset and wraps by IndexCount; C# % keeps the
							// dividend's sign. E.g. IndexCount 4096, offset 100, ABCounter 4200
							// gives 4100 % 4096 = 4.
							counterResult.ABCounter = (counterResult.ABCounter - _quanorixNoIndexStartCount) % InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount;
						}
						else
						{
							counterResult.ABCounter = (counterResult.ABCounter - (_quanorixNoIndexStartCount + InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount)) % InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount;
						}

						if (lastPosCount > int.MinValue && Configuration.Direction != LinearisationDirectionEnum.UNDEFINED && !firstLoop)
						{
							// generate artificial index pulses when the count goes from max to min or min to max; necessary because we don't have any real index pulses
							if (counterResult.ABCounter - lastPosCount < -(InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount / 2))
								counterResult.IndexCounter = (short)(_indexValue + 1);
							else if (counterResult.ABCounter - lastPosCount > (InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount / 2))
								counterResult.IndexCounter = (short)(_indexValue - 1);
						}
						else
						{
							// The first sample after the direction is known starts the index
							// counter at 0.
							counterResult.IndexCounter = 0;
							_indexValue = 0;
						}

						firstLoop = false;
					}

					if (Configuration.Direction == LinearisationDirectionEnum.UNDEFINED)
					{
						if (counterResult is CounterRefResult refRes)
						{
							// lastRefCount keeps the first sample's count, so dif below is the travel
							// since the start and its sign gives the direction.
							if (lastRefCount == int.MinValue)
								lastRefCount = counterResult.ABCounter;

							var mod = InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount;
							// Centres the displacement on zero; e.g. mod 4096, first count 1000,
							// now 1500: (500 + 2048) % 4096 - 2048 = 500.
							var dif = (counterResult.ABCounter - lastRefCount + (mod / 2)) % mod - (mod / 2);
							var absDif = Math.Abs(dif);

							// Collects distinct reference counts while the displacement stays
							// small: under half a period for the first 10, then under a sixteenth.
							if ((refCounts.Count < 10 && absDif < (mod / 2)) || absDif < (mod / 16))
							{
								if (!refCounts.Contains(refRes.ABCounterRef)) refCounts.Add(refRes.ABCounterRef);
							}
							else
							{
								// absDif is rather large, but should be around either 0 or -mod (or +mod)

								// if the first counts from the reference sensor are incomplete, the direction flag cannot be set -> repeat until direction is clear
								if (refCounts.Count < 5)
								{
									Result.Message = "Movement too fast or resolution of the reference encoder too low for reliable linearization";
									Result.Status = ResultStatus.Failed;
									Status = LinearisationStatus.CANCELING;
									// Relies on CANCELING coming after FINISHING: continue jumps
									// to the loop test, which ends the loop.
									continue;
								}

								// we just crossed the next real index
								// this jump determines the direction
								if (dif > 0)
								{
									Configuration.Direction = LinearisationDirectionEnum.POSITIVE;
									_repetition = 0;
									// Invert comes from the sum of the first and last collected
									// reference counts, compared with half the number collected.
									Configuration.Invert = refCounts[0] + refCounts[refCounts.Count - 1] < -refCounts.Count / 2;
								}
								else if (dif < 0)
								{
									Configuration.Direction = LinearisationDirectionEnum.NEGATIVE;
									_repetition = Configuration.Repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.IndexesPerPeriod;
									Configuration.Invert = refCounts[0] + refCounts[refCounts.Count - 1] > refCounts.Count / 2;
								}
							}
						}
					}
					else
					{
						// With the index connected, a count beyond one period means the board
						// never reset on an index.
						if (Configuration.IndexConnection == IndexConnectionEnum.CONNECTED && Math.Abs(counterResult.ABCounter) > InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount)
						{
							Result.Message = "No index was found. Connect the index signal or use the \"Not connected\" option in the configuration.";
							Result.Status = ResultStatus.Failed;
							Status = LinearisationStatus.CANCELING;
							continue;
						}

						if (InterfaceBoard.Instance.ResetUponIndex || Configuration.IndexConnection == IndexConnectionEnum.NOT_CONNECTED)
						{
							// reset the abiscus counter to (0)...-1 buffer the index
							if (counterResult.IndexCounter != _indexValue)
							{
								_indexValue = counterResult.IndexCounter;
								if (counterResult is CounterRefResult refResult)
								{
									// The first index change while READY fixes the reference
									// origin. The reference count is converted to units and
									// corrected by the encoder count past the index, folded into
									// ±half a period (e.g. 4000 with IndexCount 4096 becomes -96).
									// It is also corrected by half a count step and, for NEGATIVE
									// runs, by Repetitions periods.
									if (Status == LinearisationStatus.READY)
									{
										if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Scale)
											_absRefStartPosition = refResult.ABCounterRef * InterfaceBoard.Instance.ReferenceEncoderResolution;
										else if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Codewheel)
											_absRefStartPosition = refResult.ABCounterRef * 360.0 / InterfaceBoard.Instance.ReferenceEncoderResolution;

										var indexCount = InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount;
										var indexToWidth = counterResult.ABCounter < -(indexCount / 2) ? counterResult.ABCounter + indexCount : (counterResult.ABCounter > (indexCount / 2) ? counterResult.ABCounter - indexCount : counterResult.ABCounter);
										_absRefStartPosition += (Configuration.Invert ? 1 : -1) * InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(indexToWidth);

										// we have a quantized position, but when going up it should be down and vice versa
										if (Configuration.Direction == LinearisationDirectionEnum.POSITIVE)
											_absRefStartPosition -= (Configuration.Invert ? 1 : -1) * (InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(1) / 2.0);
										else _absRefStartPosition += (Configuration.Invert ? 1 : -1) * (InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(1) / 2.0);

										if (Configuration.Direction == LinearisationDirectionEnum.NEGATIVE)
											_absRefStartPosition += (Configuration.Invert ? 1 : -1) * (Configuration.Repetitions * InterfaceBoard.Instance.ActiveConfiguration.Core.PeriodLength);

										// for on the fly comparision between absolute and reference sensor start the reference sensor at 0
										_lastAbsRefPos = 0;

										// A folded count also moves _repetition, so the period
										// number matches the fold.
										if (counterResult.ABCounter < -(indexCount / 2))
											_repetition++;
										else if (counterResult.ABCounter > (indexCount / 2))
											_repetition--;

										Status = LinearisationStatus.ONGOING;
									}
									else
									{
										// Later index changes step _repetition by the direction of
										// the count wrap since the previous sample.
										if (counterResult.ABCounter - lastPosCount < -(InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount / 2))
											_repetition++;
										else if (counterResult.ABCounter - lastPosCount > (InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount / 2))
											_repetition--;
									}
								}
							}
						}
						else
						{
							// Not caught in this method; it ends the polling thread.
							throw new AssistException("Automatic linearisation needs ResetUponIndex to be set when the Index is connected.");
						}

						if (Status == LinearisationStatus.ONGOING)
						{
							int quanorixPos;
							double refPos = 0;

							if (counterResult is CounterRefResult refResult)
							{
								if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Scale)
								{
									refPos = (Configuration.Invert ? -1 : 1) * (refResult.ABCounterRef * InterfaceBoard.Instance.ReferenceEncoderResolution - _absRefStartPosition);
								}
								else if (InterfaceBoard.Instance.ActiveConfiguration.Core.Target is Codewheel)
								{
									refPos = (Configuration.Invert ? -1 : 1) * (refResult.ABCounterRef * 360.0 / InterfaceBoard.Instance.ReferenceEncoderResolution - _absRefStartPosition);
								}
							}

							// E.g. _repetition 2, IndexCount 4096 and ABCounter 10 give 8202.
							quanorixPos = _repetition * InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount + counterResult.ABCounter;

							if (_lastTick != 0)
							{
								_dirAvg.Write(quanorixPos - _lastQuanorixCount);

								// Tolerance for the averaged delta: Resolution.Option minus 9, at
								// least 0; e.g. Option 12 gives 3.
								var filterThreshold = Math.Max(0, InterfaceBoard.Instance.ActiveConfiguration.Core.Resolution.Option - 9);

								// detect changes of the direction during the linearization
								// this code checks, that no definition has changed during the linearization
								if (_dirAvg.Count == DIRnSPEED_FILTER_SIZE && Configuration.Direction == LinearisationDirectionEnum.NEGATIVE && _dirAvg.Average() > filterThreshold)
								{
									Result.Message = "Direction of linearisation inconsistent. Keep direction once a linearisation has been started.";
									Result.Status = ResultStatus.Failed;
									Status = LinearisationStatus.CANCELING;
									continue;
								}

								if (_dirAvg.Count == DIRnSPEED_FILTER_SIZE && Configuration.Direction == LinearisationDirectionEnum.POSITIVE && _dirAvg.Average() < -filterThreshold)
								{
									Result.Message = "Direction of linearisation inconsistent. Keep direction once a linearisation has been started.";
									Result.Status = ResultStatus.Failed;
									Status = LinearisationStatus.CANCELING;
									continue;
								}
							}

							_lastQuanorixCount = quanorixPos;
							_lastTick = counterResult.TimeStamp.Ticks;

							if (_firstTick == 0)
							{
								_firstTick = counterResult.TimeStamp.Ticks;
							}

							var quanorixPosDisplayUnit = InterfaceBoard.Instance.ActiveConfiguration.Core.CalculateDisplayUnitFromCount(quanorixPos);

							// In continuous mode, samples exactly at encoder position 0 before any
							// cluster exists are skipped.
							if (Configuration.Mode == ModeEnum.CONTINUOUS && MeasurementClusters.Count == 0 && quanorixPosDisplayUnit == 0.0)
							{
								_lastAbsRefPos = refPos;
								continue;
							}

							// Points are only queued when the reference position changed, so
							// standing still adds no duplicates.
							if (!refPos.Equals(_lastAbsRefPos))
							{
								_lastAbsRefPos = refPos;
								_tasks.Add(addMeasurmentPointAsync(refPos, quanorixPosDisplayUnit));
							}
						}
					}

					lastPosCount = counterResult.ABCounter;

					stw1.Stop();
					// Sleeps for the rest of the 10 ms pass.
					Thread.Sleep((int)Math.Max(0.0, 10.0 - stw1.Elapsed.TotalMilliseconds));
				}
			}

			// Waits at most 2 s for the queued tasks before the run is treated as canceled.
			if (!Task.WaitAll(_tasks.ToArray(), 2000))
			{
				Result.Status = ResultStatus.Failed;
				Status = LinearisationStatus.CANCELING;
				Result.Message = "Failed to wait for all tasks. Canceling measurement.";
			}


			if (InterfaceBoard.Instance != null)
			{
				InterfaceBoard.Instance.StopEncoder();
				restoreIndexSettings();

				if (Status != LinearisationStatus.CANCELING)
				{
					if (Configuration.Goal == GoalEnum.NEW_LINEARISATION)
					{
						var lut = CalculateLUT();
						EncoderManager.Instance.DefaultActiveChip?.MemoryMap?.ConfigurationRAM?.LUT.CopyFrom(lut);
						Result.Configuration.LUT.CopyFrom(lut);

						if (lut.LutSaturatedAtLinearization)
						{
							Result.Status = ResultStatus.Warning;
							Result.Message = "The required linearization correction exceeded the maximum possible correction of +/-45°. Saturated to +/-45°. \nPlease verify the remaining non-linearity using the \"Validate RAM LUT\" function.";
						}
						else
						{
							Result.Status = ResultStatus.Success;
						}
					}

					// Average speed from travel over the seconds between first and last sample,
					// against MaxFreqency × PeriodLength / 60. E.g. 600 and 360 give 3600 per
					// second; 720 in 0.1 s is 7200, reported as 2.0 times too fast. This warning
					// replaces a saturation message.
					var totalTimeSpent = (_lastTick - _firstTick) / (double)TimeSpan.TicksPerSecond;
					if (_traveledDistance / totalTimeSpent > InterfaceBoard.Instance.ActiveConfiguration.Core.MaxSpeed.MaxFreqency * InterfaceBoard.Instance.ActiveConfiguration.Core.PeriodLength / 60.0)
					{
						Result.Status = ResultStatus.Warning;
						Result.Message = $"The speed during the linearisation is {(_traveledDistance / totalTimeSpent) / (InterfaceBoard.Instance.ActiveConfiguration.Core.MaxSpeed.MaxFreqency * InterfaceBoard.Instance.ActiveConfiguration.Core.PeriodLength / 60.0):F1} times too fast to guarantee optimal accuracy.\nPlease change the BB setting of the sensor or reduce the linearisation speed.";
					}
					else if (Result.Status != ResultStatus.Warning)
					{
						Result.Status = ResultStatus.Success;
					}

					Status = LinearisationStatus.DONE;
				}
				else
				{
					Status = LinearisationStatus.CANCELED;
				}
			}
		}

		/// <summary>
		/// Switches the board to DAQ and waits. It reads 100 ADC positions, then 100 more after 100
		/// ms, and compares their averages. A difference above eps retries once with a longer wait
		/// and window; a second failure cancels and returns 0.
		/// </summary>
		private int GetInitialPosition()
		{
			var firstReads = new List<int>();
			var lastReads = new List<int>();

			InterfaceBoard.Instance.MeasurementMode = MeasurementModeEnum.DAQ;
			InterfaceBoard.Instance.StartRAM();

			// In ms; e.g. Option 10 and MaxFreqency 600 give max(30000, 60000) / 600 = 100.
			var timeout = (int)Math.Floor(Math.Max(30000.0, 30000.0 * (Result.Configuration.Core.Resolution.Option - 8)) / Result.Configuration.Core.MaxSpeed.MaxFreqency);
			var epsilon = 16384 / Result.Configuration.Core.Resolution.CPP;

			int averagingWindow = 100;

			var retry = false;
			double head, tail;

			do
			{
				firstReads.Clear();
				lastReads.Clear();

				Thread.Sleep(timeout);

				for (int i = 0; i < averagingWindow; i++)
				{
					var res = InterfaceBoard.Instance.ReadADC() as EncoderPositionResult;
					firstReads.Add(res.EncoderPosition);
				}

				Thread.Sleep(100);

				for (int i = 0; i < averagingWindow; i++)
				{
					var res = InterfaceBoard.Instance.ReadADC() as EncoderPositionResult;
					lastReads.Add(res.EncoderPosition);
				}

				// A spread over half the 16-bit range means the reads wrap. They are shifted to
				// the signed range, averaged, and mapped back; e.g. 65530 and 10 become -6 and 10,
				// averaging 2.
				if (firstReads.Max() - firstReads.Min() > 32767)
				{
					var headarray = new List<int>();
					foreach (var v in firstReads) headarray.Add((v + 32768) % 65536 - 32768);

					var value = headarray.Average();
					head = value < 0 ? value + 65536 : value;
				}
				else
				{
					head = firstReads.Average();
				}

				if (lastReads.Max() - lastReads.Min() > 32767)
				{
					var tailarray = new List<int>();
					foreach (var v in lastReads) tailarray.Add((v + 32768) % 65536 - 32768);

					var value = tailarray.Average();
					tail = value < 0 ? value + 65536 : value;
				}
				else
				{
					tail = lastReads.Average();
				}

				var dif = Math.Abs(head - tail);
				var eps = Math.Max(epsilon / 2, 64);

				if (dif > eps)
				{
					if (!retry)
					{
						// The wait grows by 2^(dif / eps), capped at 15000 ms; e.g. dif = 2 × eps
						// turns 100 into 400.
						timeout = (int)Math.Min(timeout * Math.Pow(2, dif / eps), 15000);
						averagingWindow = Math.Max(100, 100 * (Result.Configuration.Core.Resolution.Option - 8));
						retry = true;
					}
					else
					{
						Result.Status = ResultStatus.Failed;
						Result.Message = "The encoder was moving during the acquisition of the inital position. The initial position could not be determined. Do not move the encoder until the encoder status is \"Ready\".";
						_cancel();
						return 0;
					}
				}
				else
				{
					retry = false;
				}
			}
			while (retry);

			// The mean of head and tail divided by epsilon, taken from IndexCount; e.g. head =
			// tail = 1280 with epsilon 256 gives IndexCount - 5.
			var quanorixPos = (head + tail) / 2 / epsilon;
			return (int)Math.Round(InterfaceBoard.Instance.ActiveConfiguration.Core.IndexCount - quanorixPos);
		}
		#endregion
	}
}
