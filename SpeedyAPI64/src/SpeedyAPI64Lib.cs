/*
 * Defines integer enumerations shared with a COM type library, plus the .NET side of its
 * IOrderConnectionEvents connection point. IOrderConnectionEvents_EventProvider wraps a COM object
 * that implements IConnectionPointContainer. The first handler added to any of its seven events
 * looks up the connection point. Each added handler gets its own
 * IOrderConnectionEvents_SinkHelper, advised separately under its own cookie. The COM source then
 * calls every advised sink for each event, and a sink forwards only the callback whose delegate it
 * holds. Adds, removes and Dispose share one lock on the provider, and removing the last handler
 * or disposing releases the connection point so a later add starts over.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace SpeedyAPI64
{
	#region Enums
	/// <summary>
	/// The Guid attributes tie each enum to its type library entry. The explicit values are what
	/// cross the COM boundary, so a member must keep its number when members are added or renamed.
	/// </summary>
	[Guid ("B6E3CB15-E6EA-4414-B592-F50B6CB22E8D")]
	public enum APIEnum : int
	{
		aeSpeedy = 0,
		aeCTP = 1,
		aeFemas = 2,
		aeKSFt = 3,
		aeKStrd = 4,
		aeHSctp = 5,
		aeHSufxFutOpt = 6,
		aeHSufxStockOpt = 7,
		aeKNctp = 8,
	}

	[Guid ("F61BFDE2-0013-4C5E-929F-89E619C769CF")]
	public enum CancelMarketEnum : int
	{
		cmTWFutures = 0,
		cmTWOptions = 1,
		cmTWSE = 2,
		cmOTC = 3,
		cmForeignFutures = 4,
		cmForeignOptions = 5,
		cmCNFutures = 6,
		cmCNOptions = 7,
		cmAll = 8,
	}

	/// <summary>
	/// A cancel-working result reaches managed code as the first argument of the OnCancelWorking
	/// callback relayed by the sink helper below.
	/// </summary>
	[Guid ("4CF96673-6390-4DC3-9788-758CAAC77902")]
	public enum CancelWorkingResultEnum : int
	{
		cwrOK = 0,
		cwrProcessNotExists = 1,
		cwrNoWorking = 2,
		cwrAENoRights = 3,
	}

	[Guid ("71CC23D1-3346-40F1-BCD4-16D669AEBE97")]
	public enum ConnectionTypeEnum : int
	{
		ctSendOrder = 0,
		ctRecvExecution = 1,
		ctBoth = 2,
		ctRecvFillOnly = 3,
		ctRecvConfirmOnly = 4,
	}

	[Guid ("586B2B9D-613C-4C53-8FED-ABB134FC73E8")]
	public enum CxlRejResponseToEnum : int
	{
		crrNone = 0,
		crrNew = 1,
		crrReplace = 2,
		crrCancel = 3,
		crrQuote = 4,
		crrQuoteCancel = 5,
		crrOrderStatus = 6,
		crrQuoteRequest = 7,
	}

	[Guid ("3FCBDA4C-B545-42EF-ADF0-974FF806A2BF")]
	public enum EventTypeEnum : int
	{
		evtNone = 0,
		evtCall = 1,
		evtPut = 2,
	}

	/// <summary>
	/// Values of this enum arrive as the dup argument of OnExecutionReport and are passed to the
	/// handler unchanged.
	/// </summary>
	[Guid ("5F6B25FF-6BAC-421A-A380-48666C773D1D")]
	public enum ExecDupEnum : int
	{
		edNewExecution = 0,
		edPossibleDuplicate = 1,
		edSpeedyGenerate = 2,
	}

	[Guid ("79B9FDC1-D7EF-46CA-8859-4D104A0FF81E")]
	public enum ExecRestatementReasonEnum : int
	{
		/// <summary>
		/// Only the zero member is named, so any other value received is still a legal int but has
		/// no member name here.
		/// </summary>
		errNone = 0,
	}

	[Guid ("E8EFFBD4-F77A-4A91-9354-76A5145E9B4E")]
	public enum ExecTransTypeEnum : int
	{
		ettNone = 0,
		ettNew = 1,
		ettCancel = 2,
		ettCorrect = 3,
		ettStatus = 4,
	}

	[Guid ("74AEED34-EC93-41A2-A0C3-EA9A78F7FFCA")]
	public enum ExecTypeEnum : int
	{
		etNone = 0,
		etPendingNew = 1,
		etNew = 2,
		etPendingReplace = 3,
		etReplaced = 4,
		etPendingCancel = 5,
		etCanceled = 6,
		etPartiallyFilled = 7,
		etFilled = 8,
		etQuoteAccept = 9,
		etExpired = 10,
		etRejected = 11,
		etOrderStatus = 12,
		etQuoteRequestAccept = 13,
	}
	#endregion Enums
	#region Interfaces
	#endregion Interfaces
	#region StructureClasses
	#endregion StructureClasses
	#region Event interface and Delegates
	//引入函式指標類別-IOrderConnectionEvents_SinkHelper
	[TypeLibType (TypeLibTypeFlags.FHidden)]
	[ClassInterface (ClassInterfaceType.None)]
	public sealed class IOrderConnectionEvents_SinkHelper : SpeedyAPI64.IOrderConnectionEvents
	{
		/// <summary>
		/// Each sink holds at most one non-null delegate, set by the provider's add accessor for
		/// the event the sink was created for; the other six stay null.
		/// </summary>
		public SpeedyAPI64.IOrderConnectionEvents_OnConnectedEventHandler m_OnConnectedDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnDisconnectedEventHandler m_OnDisconnectedDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnExecutionReportEventHandler m_OnExecutionReportDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnRecoverFinishedEventHandler m_OnRecoverFinishedDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnNewsEventHandler m_OnNewsDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnLogonReplyEventHandler m_OnLogonReplyDelegate;
		public SpeedyAPI64.IOrderConnectionEvents_OnCancelWorkingEventHandler m_OnCancelWorkingDelegate;
		/// <summary>
		/// Cookie returned by IConnectionPoint.Advise for this sink; the provider passes it back to
		/// Unadvise when the handler is removed or the provider is disposed.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// The COM source calls this on every advised sink, so a sink made for another event has no
		/// delegate here and does nothing.
		/// </summary>
		public void OnConnected ()
		{
			if (m_OnConnectedDelegate != null)
				m_OnConnectedDelegate ();
		}

		public void OnDisconnected ()
		{
			if (m_OnDisconnectedDelegate != null)
				m_OnDisconnectedDelegate ();
		}

		/// <summary>
		/// The report and dup arguments are passed through unchanged to the one registered handler,
		/// if this sink holds one.
		/// </summary>
		public void OnExecutionReport (ExecutionReportMessage report, ExecDupEnum dup)
		{
			if (m_OnExecutionReportDelegate != null)
				m_OnExecutionReportDelegate (report, dup);
		}

		public void OnRecoverFinished (int result)
		{
			if (m_OnRecoverFinishedDelegate != null)
				m_OnRecoverFinishedDelegate (result);
		}

		public void OnNews (NewsMessage news)
		{
			if (m_OnNewsDelegate != null)
				m_OnNewsDelegate (news);
		}

		/// <summary>
		/// The three logon arguments reach the handler in the same order the source supplies them.
		/// </summary>
		public void OnLogonReply (string text, LogonResultEnum result, int code)
		{
			if (m_OnLogonReplyDelegate != null)
				m_OnLogonReplyDelegate (text, result, code);
		}

		public void OnCancelWorking (CancelWorkingResultEnum result, int count)
		{
			if (m_OnCancelWorkingDelegate != null)
				m_OnCancelWorkingDelegate (result, count);
		}

		/// <summary>
		/// Internal, so only this assembly creates sinks. Each starts with no handler and a zero
		/// cookie until the provider's add accessor advises it and fills in both.
		/// </summary>
		internal IOrderConnectionEvents_SinkHelper ()
		{
			m_dwCookie = 0;
			m_OnConnectedDelegate = null;
			m_OnDisconnectedDelegate = null;
			m_OnExecutionReportDelegate = null;
			m_OnRecoverFinishedDelegate = null;
			m_OnNewsDelegate = null;
			m_OnLogonReplyDelegate = null;
			m_OnCancelWorkingDelegate = null;
		}
	}

	//內部類別- IOrderConnectionEvents_EventProvider
	internal sealed class IOrderConnectionEvents_EventProvider : SpeedyAPI64.IOrderConnectionEvents_Event, System.IDisposable
	{
		/// <summary>
		/// Set by the constructor and kept for the provider's lifetime; Init uses it each time the
		/// connection point has to be found again.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// One entry per added handler, in add order. It is null before the first add and again
		/// after the last remove or Dispose.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means no sink is advised; each add accessor checks it to decide whether Init must
		/// run first.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		//初始化要用到的內部成員
		private void Init()
		{
			//宣告IConnectionPoint
			IConnectionPoint tmpConnectionPoint = null;

			//取得ConnectionPoint
			System.Guid tmpGuid = typeof (SpeedyAPI64.IOrderConnectionEvents).GUID;
			// The Guid names the outgoing interface whose connection point is wanted; if the
			// container does not expose it, FindConnectionPoint fails here and the add does not
			// complete.
			m_ConnectionPointContainer.FindConnectionPoint (ref tmpGuid, out tmpConnectionPoint);
			// Stored only after FindConnectionPoint returns, so a failure leaves the field null
			// and the next add tries the lookup again.
			m_ConnectionPoint = tmpConnectionPoint;

			//實體化Helper類別的物件陣列
			m_aEventSinkHelpers = new System.Collections.ArrayList ();

		}

		/// <summary>
		/// Each add advises a new sink, so adding the same delegate twice gives two sinks and two
		/// calls per event, and each remove takes out one of them.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnConnectedEventHandler OnConnected
		{
			add
			{
				// Locking on the provider serializes every add, remove and Dispose, since they all
				// read and replace the same connection point and list.
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					// Advise runs before the sink is stored. If it throws, the sink never enters
					// the list and the finally block still releases the lock.
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnConnectedDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			// Finds the first sink whose OnConnected delegate equals value, unadvises it and
			// stops. An unknown delegate, or a list that is already null, leaves everything
			// unchanged.
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						// Count is read before RemoveAt, so helperCount == 1 means the list held
						// only this sink and is now empty. Example: with OnConnected and OnNews
						// handlers added, removing OnConnected sees 2 and keeps the connection
						// point; removing OnNews next sees 1 and releases it.
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							if (tmpSink.m_OnConnectedDelegate != null && tmpSink.m_OnConnectedDelegate.Equals (value))
							{
								// The break straight after means indexes past i, which shift down
								// by one here, are never read.
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									// After the release, the next add finds m_ConnectionPoint null
									// and calls Init, which looks up the connection point again
									// and creates a new list.
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Same pattern as OnConnected, keyed on m_OnDisconnectedDelegate, with its own sink per
		/// added handler.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnDisconnectedEventHandler OnDisconnected
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnDisconnectedDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							// Only a sink built for this event can match; sinks for other events
							// hold null in this field and are skipped.
							if (tmpSink.m_OnDisconnectedDelegate != null && tmpSink.m_OnDisconnectedDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Handlers added here receive each execution report together with its ExecDupEnum value,
		/// relayed by the sink.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnExecutionReportEventHandler OnExecutionReport
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					// The cookie is kept on the sink itself, so removal needs no separate lookup
					// table.
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnExecutionReportDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							// Delegate equality uses Delegate.Equals, so a handler built from the
							// same method and target as the added one also matches.
							if (tmpSink.m_OnExecutionReportDelegate != null && tmpSink.m_OnExecutionReportDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Mirrors the other events; a handler added here receives the integer result passed to
		/// OnRecoverFinished.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnRecoverFinishedEventHandler OnRecoverFinished
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnRecoverFinishedDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							if (tmpSink.m_OnRecoverFinishedDelegate != null && tmpSink.m_OnRecoverFinishedDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									// Releasing the runtime callable wrapper drops the reference
									// obtained from FindConnectionPoint; the container reference
									// is left alone.
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Each news callback is relayed to every handler added through this event, one sink per
		/// handler.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnNewsEventHandler OnNews
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnNewsDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							// Scans at most the count read before the loop; the list cannot change
							// meanwhile because the lock is held.
							if (tmpSink.m_OnNewsDelegate != null && tmpSink.m_OnNewsDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Handlers added here receive the logon text, result and code exactly as the sink receives
		/// them.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnLogonReplyEventHandler OnLogonReply
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnLogonReplyDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							// A remove that matches nothing still takes and releases the lock but
							// changes neither the list nor the connection point.
							if (tmpSink.m_OnLogonReplyDelegate != null && tmpSink.m_OnLogonReplyDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// Handlers added here receive the cancel-working result and count from the sink.
		/// </summary>
		public event SpeedyAPI64.IOrderConnectionEvents_OnCancelWorkingEventHandler OnCancelWorking
		{
			add
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (m_ConnectionPoint == null)
						Init ();
					//實體化SinkHelper實體
					SpeedyAPI64.IOrderConnectionEvents_SinkHelper tmpSink = new SpeedyAPI64.IOrderConnectionEvents_SinkHelper ();
					int tmpCookie = 0;
					this.m_ConnectionPoint.Advise (tmpSink, out tmpCookie);
					tmpSink.m_dwCookie = tmpCookie;
					tmpSink.m_OnCancelWorkingDelegate = value;
					this.m_aEventSinkHelpers.Add (tmpSink);
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
			remove
			{
				System.Threading.Monitor.Enter (this);
				try {
					if (this.m_aEventSinkHelpers != null)
					{
						int helperCount = m_aEventSinkHelpers.Count;
						for (int i = 0; i < helperCount; i++)
						{
							IOrderConnectionEvents_SinkHelper tmpSink = (IOrderConnectionEvents_SinkHelper) m_aEventSinkHelpers[i];
							if (tmpSink.m_OnCancelWorkingDelegate != null && tmpSink.m_OnCancelWorkingDelegate.Equals (value))
							{
								this.m_aEventSinkHelpers.RemoveAt (i);
								this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
								if (helperCount == 1) //oh, the otherWise is false, it is last one -> release and dispose all we have created
								{
									// This teardown is the same one Dispose performs, so a
									// provider whose handlers were all removed has nothing left
									// for Dispose to do.
									Marshal.ReleaseComObject (this.m_ConnectionPoint);
									m_ConnectionPoint = null;
									this.m_aEventSinkHelpers = null;
								};
								break;
							}
						}//for
					}//if
				} finally {
					System.Threading.Monitor.Exit (this);
				}
			}
		}

		/// <summary>
		/// The cast queries the COM object for IConnectionPointContainer and throws
		/// InvalidCastException if it lacks that interface; nothing else is contacted until the
		/// first add.
		/// </summary>
		public IOrderConnectionEvents_EventProvider(object container)
		{
			//取得 ConnectionPointContainer (這邊要把型態是object container轉成ComType library裡定義的IConnectionPointContainer)
			m_ConnectionPointContainer = (IConnectionPointContainer) container;
		}

		public void Dispose ()
		{
			// Unadvises every sink still advised and releases the connection point, as removing
			// the last handler does.
			System.Threading.Monitor.Enter (this);
			try {
				// A null connection point means nothing is advised, so a second Dispose, or one
				// after every handler was removed, does nothing.
				if (m_ConnectionPoint != null)
				{
					// The list is non-null whenever the connection point is, since Init creates
					// both and every teardown clears both together.
					foreach (IOrderConnectionEvents_SinkHelper tmpSink in m_aEventSinkHelpers)
						this.m_ConnectionPoint.Unadvise (tmpSink.m_dwCookie);
					Marshal.ReleaseComObject (this.m_ConnectionPoint);
					m_ConnectionPoint = null;
					this.m_aEventSinkHelpers = null;
				}
			} finally {
				System.Threading.Monitor.Exit (this);
			}
			System.GC.SuppressFinalize (this);
		}
	}//EventProvider-end
	#endregion Event interface and Delegates
}
