/*
 * Drives one content job through a delivery service: DeliverAsync gets an endpoint from the
 * service, subscribes to it and waits for it to become ready. It then reads the stream in chunks
 * and writes each chunk to the endpoint, raising state events to its own observers at each step.
 * Execute changes the shared State and PausedState. PausedState drives a manual-reset event that
 * the blocking waits inside delivery watch, along with a stop-token source. Endpoint state events
 * arriving through OnNext are turned into delivery states, and other events pass through
 * unchanged.
 */
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Models.Streams.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Models.EndPoints.Events;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
	public class ContentJobDelivery : Observable<IEvent>, IContentJobDelivery<IEvent>,IActionState<DeliveryState>, IDisposable, IHPObserver<IEvent>
	{
		private readonly IContentDeliveryService _deliveryService;
		private IEndPoint<IEvent> _endPoint;
		private bool _disposed;
		private uint _totalBytesRead;
		private uint _totalBytesSent;
		/// <summary>
		/// Signaled only while PausedState is NotPaused; WaitForPausedJobOrCancel blocks on it, so
		/// a paused job halts before connecting and again after connecting.
		/// </summary>
		private ManualResetEvent _deliveryPausedWaitHandle = new ManualResetEvent(false);
		private DeliveryPausedState _pausedState;
		/// <summary>
		/// Chunk size for reads and writes; it is replaced by the endpoint's SendBufferSize when
		/// that is positive, and otherwise stays 4096.
		/// </summary>
		private uint _sendBufferSize = 4096;
		/// <summary>
		/// Set once ConnectAsync succeeds and reset only at the start of DeliverAsync, so a retry
		/// pass within the same call reuses the connection rather than connecting again.
		/// </summary>
		private bool _endPointConnected;
		/// <summary>
		/// Cancelled by Shutdown to stop waits and loops independently of the caller's token; a
		/// cancelled source cannot be reset, so RestartJob replaces it with a new one.
		/// </summary>
		private ICancelTokenSource _stopToken = new CancelTokenSource();

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentJobDelivery"/> class.
		/// </summary>
		/// <param name="deliveryService">The delivery service.</param>
		/// <param name="attributes">The attributes.</param>
		public ContentJobDelivery(IContentDeliveryService deliveryService, IDeliveryAttributes attributes, DeliveryPausedState initialPausedSate)
		{
			Validator.ThrowIfNull(deliveryService, "deliveryService");
			Validator.ThrowIfNull(attributes, "attributes");

			Created = DateTime.Now;
			_deliveryService = deliveryService;
			Attributes = attributes;
			State = DeliveryState.Initializing;
			// Goes through the setter, which acts only on a change: if the passed value equals the
			// field's default, the wait handle keeps its initial unsignaled state.
			PausedState = initialPausedSate;
		}

		public IDeliveryAttributes Attributes { get; private set; }
		public DeliveryState State { get; private set; }

		public DeliveryPausedState PausedState
		{
			get { return _pausedState; }
			private set
			{
				if (!_pausedState.Equals(value))
				{
					_pausedState = value;
					if (_pausedState == DeliveryPausedState.NotPaused)
						_deliveryPausedWaitHandle.Set();
					else
						_deliveryPausedWaitHandle.Reset();
				}
			}
		}

		public DateTime Created { get; private set; }
		public DateTime Started { get; private set; }
		public DateTime Completed { get; private set; }
		public string ServiceType
		{
			get { return (string) Attributes.Properties.GetValue("DeliveryType_t"); }
		}

		public string JobDestination
		{
			get { return (string) Attributes.Properties.GetValue("DisplayAddress_t"); }
		}

		public IEndPoint<IEvent> EndPoint
		{
			get{ return _endPoint; }
		}

		public uint TotalBytesSent
		{
			get { return _totalBytesSent; }
		}

		public virtual async Task<bool> DeliverAsync(IDataReadStream readStream, ICancelToken cancelToken)
		{
			Validator.ThrowIfNull(readStream, "readStream");
			Validator.ThrowIfNull(cancelToken, "cancelToken");
			var bSuccess = false;
			Started = DateTime.Now;

				try
				{
					NotifyOnNext(new ContentJobDeliveryStateEvent(this, DeliveryState.Processing, 0));
					// A job that starts paused still goes on to create the endpoint; actual
					// sending waits later on the pause handle.
					if (PausedState == DeliveryPausedState.Paused)
					{
						State = DeliveryState.Paused;
						NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
					}

				    _endPoint = await _deliveryService.CreateEndPointAsync(this, cancelToken);

					if (_endPoint != null)
					{
						_endPointConnected = false;
						// A zero SendBufferSize keeps the current chunk size; for example, 8192
						// gives reads of up to 8192 bytes per chunk.
						if (_endPoint.SendBufferSize > 0)
						{
							_sendBufferSize = _endPoint.SendBufferSize;
						}

						NotifyOnNext(new DeliveryJobEvent(this, _endPoint));

						// Subscribing routes endpoint state events into OnNext, which keeps State
						// in step with the endpoint during the wait and send below.
						_endPoint.Subscribe(this);
						var tryAgain = false;
						do
						{
							// The counters restart on each pass because a retry rereads the stream
							// from its start.
							_totalBytesRead = 0;
							_totalBytesSent = 0;
							WaitForReadyEndPoint(_endPoint,cancelToken);

							if (cancelToken.IsCancellationRequested)
								break;

							State = DeliveryState.Sending;
							NotifyOnNext(new DeliveryJobEvent(this, _endPoint));

							bSuccess = await DeliverDataAsync(readStream, _endPoint, cancelToken);
							// A retry happens only when the pass failed with State Error, the
							// caller has not cancelled, the endpoint keeps its connection after a
							// write failure, and WaitForUserToResumeCancelJob reports a resume.
							if (!bSuccess && (!cancelToken.IsCancellationRequested && State == DeliveryState.Error) && !_endPoint.DisconnectOnWriteFailure && WaitForUserToResumeCancelJob(cancelToken))
							{
								readStream.Seek(0, SeekOrigin.Begin);
								tryAgain = true;
							}
							else
							{
								tryAgain = false;
							}
						} while (tryAgain);

						NotifyOnNext(new ContentJobDeliveryStateEvent(this, DeliveryState.ReadComplete, _totalBytesRead));

						// Save the state if the job was delivered
						if (bSuccess)
						{
							// WriteDone and the byte count are recorded only on success; the
							// disconnect below runs either way.
							_endPoint.WriteDone();
							_endPoint.Status.Bytes = _totalBytesSent;
							NotifyOnNext(new DeliveryJobEvent(this, _endPoint));
						}

						_deliveryService.Disconnect(_endPoint);
						NotifyOnNext(new DeliveryJobEvent(this, _endPoint));
				
						// Example: a failed pass with the token cancelled gives Canceled, while a
						// failed pass without a cancel gives Error.
						State = bSuccess ? DeliveryState.Completed : cancelToken.IsCancellationRequested ? DeliveryState.Canceled : DeliveryState.Error;
						NotifyOnNext(new DeliveryJobEvent(this, _endPoint));
					}

					// Recomputes the final state on every path, including a null endpoint, unless
					// Shutdown set it; with no endpoint, bSuccess is false, so no cancel gives
					// Error.
					if (State != DeliveryState.Shutdown)
					{
						if (!bSuccess && !cancelToken.IsCancellationRequested)
							State = DeliveryState.Error;
						else if (!bSuccess && cancelToken.IsCancellationRequested)
							State = DeliveryState.Canceled;
						else
							State = DeliveryState.Completed;
					}
					NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
				}
				catch (Exception e)
				{
					// An exception from any step, including the endpoint or the stream, is
					// reported to observers instead of thrown; the return value is whatever
					// bSuccess held at that point.
					State = DeliveryState.Error;
					NotifyOnError(e);
				}

			return bSuccess;
		}


		public virtual void WaitForPausedJobOrCancel(ICancelToken cancelToken)
		{
			// Returns when the job is unpaused, the caller cancels, or Shutdown fires, without
			// saying which, so callers recheck the token afterwards.
			WaitHandle.WaitAny(new[] {_deliveryPausedWaitHandle, cancelToken.WaitHandle, _stopToken.Token.WaitHandle});
		}

		public virtual bool Execute(StateOperation operation)
		{
			// Each branch updates State before notifying, so the event carries the new state; the
			// method returns true for every operation, including ones not handled here.
			switch (operation)
			{
				case StateOperation.Cancel:
					// Observers see Canceling in the event, and State then settles on Canceled
					// without a further notification.
					State = DeliveryState.Canceling;
					if (_endPoint != null)
					{
						_endPoint.Execute(operation);
					}
					NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
					State = DeliveryState.Canceled;
					break;
				case StateOperation.Pause:
					State = DeliveryState.Paused;
					PausedState = DeliveryPausedState.Paused;
					if (_endPoint != null)
					{
						_endPoint.Execute(operation);
					}
					NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
					break;
				case StateOperation.Resume:
					State = DeliveryState.Resuming;
					PausedState = DeliveryPausedState.NotPaused;
					if (_endPoint != null)
					{
						_endPoint.Execute(operation);
					}
					NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
					break;
				case StateOperation.Shutdown:
					// The stop token is cancelled even for a job that is already cancelling, so
					// any blocked wait returns; only the state change and the notification are
					// skipped in that case.
					_stopToken.Cancel();
					if (State != DeliveryState.Canceled && State != DeliveryState.Canceling)
					{
						State = DeliveryState.Shutdown;
						if (_endPoint != null)
						{
							_endPoint.Execute(operation);
						}
						NotifyOnNext(new ContentJobDeliveryStateEvent(this, State, 0));
					}
					break;
				case StateOperation.Restart:
					RestartJob();
					break;
			}
			return true;
		}

		public void OnCompleted(IHPObservable<IEvent> observer)
		{
			State = DeliveryState.Completed;
			Completed = DateTime.Now;
			NotifyOnComplete();
		}

		public void OnError(Exception error, IHPObservable<IEvent> observer)
		{
			State = DeliveryState.Error;
			NotifyOnError(error);
		}

		public void OnNext(IEvent evt, IHPObservable<IEvent> observable)
		{
			var endPointStateEvent = evt as EndPointStateEvent;
			if (endPointStateEvent != null)
			{
				var endPoint = endPointStateEvent.Source as IEndPoint<IEvent>;
				// Endpoint updates are ignored once the job is completed, shut down, cancelling,
				// cancelled or paused, so a late endpoint event cannot overwrite those states.
				if (endPoint != null && State != DeliveryState.Completed && State != DeliveryState.Shutdown && State != DeliveryState.Canceling && State != DeliveryState.Canceled && _pausedState != DeliveryPausedState.Paused)
				{
					switch (endPoint.Status.State)
					{
						case EndPointState.Busy:
							State = DeliveryState.Sending;
							break;
						case EndPointState.Unknown:
							State = DeliveryState.Unknown;
							break;
						case EndPointState.Offline:
						case EndPointState.Unavailable:
						case EndPointState.Disabled:
							State = DeliveryState.Offline;
							break;
						case EndPointState.Ready:
							// It could just be a flicker
							if (State != DeliveryState.Sending)
							{
								State = DeliveryState.Ready;
							}
							break;
						case EndPointState.Paused:
							State = DeliveryState.Paused;
							break;
						case EndPointState.Aborted:
							State = DeliveryState.Aborted;
							break;
						case EndPointState.Error:
							State = DeliveryState.Error;
							break;
						case EndPointState.NeedsCredentials:
						case EndPointState.NeedsPin:
						case EndPointState.NeedsPassphrase:
						case EndPointState.NeedsUserInteraction:
							State = DeliveryState.NeedsAssistance;
							break;
					}
					NotifyOnNext(new DeliveryJobEvent(this, endPoint));
				}
			}
			else
			{
				// Events that are not endpoint state events are forwarded to this job's observers
				// unchanged.
				NotifyOnNext(evt);
			}
		}

		public bool CanDeliverJob()
		{
			return _deliveryService != null && _deliveryService.CanDeliverJob(Attributes);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId ="_deliveryPausedWaitHandle")]
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The endpoint is handed back to the service before it is disposed.
					if (_endPoint != null)
					{
						_deliveryService.ReleaseEndPoint(_endPoint);
						ObjectExtension.DisposeObject(ref _endPoint);
					}
					ObjectExtension.DisposeObject(ref _deliveryPausedWaitHandle);
					ObjectExtension.DisposeObject(ref _stopToken);
				}
				_disposed = true;
			}
		}

		private void WaitForReadyEndPoint(IEndPoint<IEvent> endPoint, ICancelToken cancelToken)
		{
			State = DeliveryState.Initializing;
			NotifyOnNext(new DeliveryJobEvent(this, endPoint));

			// Polls the endpoint state and reports each poll. The loop ends when the endpoint is
			// Ready, Busy, Aborted or Offline, or when the caller or Shutdown cancels.
			while (endPoint.Status.State != EndPointState.Ready && endPoint.Status.State != EndPointState.Busy && endPoint.Status.State != EndPointState.Aborted && endPoint.Status.State != EndPointState.Offline && !cancelToken.IsCancellationRequested && !_stopToken.IsCancellationRequested)
			{
				// Wait() blocks the calling thread for each poll, so this method is synchronous
				// even when it runs inside the async DeliverAsync.
				_deliveryService.UpdateDeliveryEndPointStateAsync(endPoint, cancelToken, 1000).Wait();
				NotifyOnNext(new DeliveryJobEvent(this, endPoint));
			}
			// After polling ends, the service does its own ready-or-cancel wait on the _endPoint
			// field, which is the same endpoint when this is called from DeliverAsync.
			_deliveryService.WaitForEndPointReadyOrCancel(_endPoint,cancelToken);
		}

		private async Task<bool> DeliverDataAsync(IDataReadStream readStream, IEndPoint<IEvent> endPoint, ICancelToken cancelToken)
		{
			var bSuccess = false;

			var buffer = new byte[_sendBufferSize];
			// A read that returns zero bytes sends nothing, and the loop relies on ReadDone or a
			// cancel to end.
			while (!cancelToken.IsCancellationRequested && !_stopToken.IsCancellationRequested && State != DeliveryState.Error && !readStream.ReadDone && !_disposed)
			{

				State = DeliveryState.Reading;
				NotifyOnNext(new DeliveryJobEvent(this, endPoint));

				var count = await readStream.ReadAsync(buffer, 0, buffer.Length, cancelToken);

				if (count > 0)
				{
					// The counters are uint, so in the default unchecked context totals above
					// 4,294,967,295 bytes wrap around.
					_totalBytesRead += (uint) count;

					// Connecting waits for the first chunk that has data, so a stream with no data
					// never connects; the pause handle is checked both before and after
					// connecting.
					if (!_endPointConnected)
					{
						WaitForPausedJobOrCancel(cancelToken);

						if (!cancelToken.IsCancellationRequested)
						{
							State = DeliveryState.Processing;
							NotifyOnNext(new DeliveryJobEvent(this, endPoint));
							_deliveryService.WaitForEndPointReadyOrCancel(_endPoint, cancelToken);

							if (!cancelToken.IsCancellationRequested)
							{
								_endPointConnected = await _deliveryService.ConnectAsync(endPoint, cancelToken);
								if (_endPointConnected)
								{
									WaitForPausedJobOrCancel(cancelToken);
								}
							}
						}
					}

					if (_endPointConnected && !cancelToken.IsCancellationRequested && State != DeliveryState.Error)
					{
						// Trace with RetryOnWriteFailure set: the first failure leaves the counter
						// at 1, so the test 1 > 0 passes, the counter drops to 0 and the same
						// buffer is written again; a second failure sees 0, sets Error and exits.
						// Without retry, the first failure sets Error and the loop ends.
						var retryAttempts = 1;

						do
						{
							State = DeliveryState.Sending;
							try
							{
								await endPoint.WriteAsync(buffer, count, cancelToken);
								_totalBytesSent += (uint) count;
								NotifyOnNext(new DeliveryJobEvent(this, endPoint));
								bSuccess = true;
								break;
							}
							catch (Exception) // Let the retry logic handle this
							{
								// Error is set only on the last permitted failure; an earlier
								// failure with retries enabled loops to write the same buffer
								// again.
								if (retryAttempts == 0 || !_endPoint.RetryOnWriteFailure)
								{
									State = DeliveryState.Error;
									NotifyOnNext(new DeliveryJobEvent(this, endPoint));
								}
							}

						} while (retryAttempts-- > 0 && _endPoint.RetryOnWriteFailure);
					}
					else
					{
                        // Reached when there is no connection, the token has fired, or State is
                        // Error; a cancel or Shutdown gives Aborted, and anything else gives
                        // Error.
                        State = cancelToken.IsCancellationRequested || _stopToken.IsCancellationRequested ? DeliveryState.Aborted : DeliveryState.Error;
                        NotifyOnNext(new DeliveryJobEvent(this, endPoint));
						if (State != DeliveryState.Aborted)
						{
							// There was an error. We can pause and try again
							if (WaitForUserToResumeCancelJob(cancelToken))
							{
								// Rewinding restarts from the first chunk; _endPointConnected is
								// left as it was.
								readStream.Seek(0, SeekOrigin.Begin);
								_totalBytesRead = 0;
							}
							else
							{
								break;
							}
						}
					}
				}
			}
			// Success needs the whole stream read, no cancel or Shutdown, and at least one chunk
			// written; for example, a stream that ends before any write returns false.
			bSuccess = (!cancelToken.IsCancellationRequested && !_stopToken.IsCancellationRequested && readStream.ReadDone && bSuccess);
			return bSuccess;

		}

		private bool WaitForUserToResumeCancelJob(ICancelToken cancelToken)
		{
			var bResumed = false;

			// Pausing through Execute resets the pause handle and tells the endpoint, so the loop
			// below waits until Execute(Resume) sets PausedState back to NotPaused.
			Execute(StateOperation.Pause);

			while (!cancelToken.IsCancellationRequested && IsObservered)
			{
				// Each wait lasts at most a second, so PausedState is rechecked about once a
				// second.
				var status = WaitHandle.WaitAny(new[] { cancelToken.WaitHandle, _stopToken.Token.WaitHandle }, 1000);
				// Anything but a time out means the job was canceled or stopped
				if (0x00000102 != status)
				{
					break;
				}

				// See if the user wants to unpause
				if (PausedState == DeliveryPausedState.NotPaused)
				{
					bResumed = true;
					break;
				}
			}
			return bResumed;
		}

		private void RestartJob()
		{
			_totalBytesRead = 0;
			_totalBytesSent = 0;
			if (_endPoint != null)
			{
				_deliveryService.ReleaseEndPoint(_endPoint);
				ObjectExtension.DisposeObject(ref _endPoint);
			}
			// The stop token is replaced after disposal because Shutdown may have cancelled it;
			// unpausing signals the handle so that a new DeliverAsync run is not blocked.
			ObjectExtension.DisposeObject(ref _stopToken);
			PausedState = DeliveryPausedState.NotPaused;
			_stopToken = new CancelTokenSource();
			State = DeliveryState.Initializing;
		}
	}
}
