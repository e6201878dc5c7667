/*
 * Runs long operations in the background behind a REST service and tracks their progress in a
 * static dictionary of requests, keyed by a tag plus a timestamp. PUT validates a request, checks
 * that no other operation is busy, stores the request under a new ID, starts the work on a task
 * and returns the ID at once. GET and DELETE parse that ID back to read or drop the entry, and GET
 * also takes the special IDs "QUERY" and "QUERYALL". Being static in a generic class, the
 * dictionary is shared by every instance of the same closed type, and subclasses change the
 * behaviour only through the virtual hooks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
{
	public abstract class AsynchronousRoutableRestServiceBase<TRequest, TResponse, TStatus> : RoutableRestServiceBase<TRequest, TResponse>
		where TRequest : IHasMachineId, IHasAsyncID, IHasAsyncStatus, IReturn<TResponse>, new()
		where TResponse : class, IHasResponseStatus, IHasAsyncInfoStatus<TRequest>, IHasAsyncIDList, new()
		where TStatus : IHasAsyncStatus, IHasAsyncInfoStatus<TRequest>, new()
	{
		protected static ConcurrentDictionary<StatusIDType, TRequest> theStatus = new ConcurrentDictionary<StatusIDType, TRequest>();

		public struct StatusInfo
		{
			/// <summary>
			/// TimeStamp is taken from the entry's key, so it is the operation's creation time, not
			/// the time of its last progress change.
			/// </summary>
			public DateTime TimeStamp { get; set; }
			public AsyncProgressState Status { get; set; }
		}

		protected class StatusIDType : IEquatable<StatusIDType>
		{
			/// <summary>
			/// Parses the text form made by ToString: "abc:123" gives IdTag "abc" and
			/// FromBinary(123), while "123" gives an empty tag. Only the first two colon-separated
			/// parts are used.
			/// </summary>
			public StatusIDType (string id)
			{
				long l;
				string [] pair = id.Split(':');

				if (pair.Length > 1)
				{
					IdTag = pair[0];
					id = pair[1];
				}
				else
				{
					IdTag = string.Empty;
					id = pair[0];
				}
				// Non-numeric text yields DateTime.MinValue, so a malformed ID becomes a key that
				// lookups report as an invalid operation ID.
				if (long.TryParse(id, out l))
					TimeStamp = DateTime.FromBinary(l);
				else
					TimeStamp = DateTime.MinValue;
			}

			public StatusIDType (string tag, DateTime timestamp)
			{
				IdTag = tag;
				TimeStamp = timestamp;
			}

			public string IdTag { get; set; }

			public DateTime TimeStamp { get; set; }

			/// <summary>
			/// Inverse of the parsing constructor. An empty tag drops the colon, and the parser
			/// reads that back as an empty tag.
			/// </summary>
			public override string ToString ()
			{
				if (IdTag != string.Empty)
					return IdTag + ":" + TimeStamp.ToBinary().ToString();
				return TimeStamp.ToBinary().ToString();
			}

			public override bool Equals(object obj)
			{
				if (!(obj is StatusIDType))
					return false;
				return Equals((StatusIDType)obj);
			}

			public bool Equals(StatusIDType other)
			{
				return IdTag == other.IdTag && TimeStamp == other.TimeStamp;
			}

			/// <summary>
			/// The hash is taken from the same string that clients receive as the operation ID.
			/// </summary>
			public override int GetHashCode()
			{
				return ToString().GetHashCode();
			}
		}

		public static bool AnyOngoingOperation()
		{
			// NotStarted, Started and Running entries all count as ongoing here.
			return theStatus.Where(s => s.Value.Progress != AsyncProgressState.Finished && s.Value.Progress != AsyncProgressState.Failed && s.Value.Progress != AsyncProgressState.None).Any();
		}

		public static StatusInfo GetLastStatusForMachine (string machineId)
		{
			// Sorted newest first, so the loop returns on its first item, which is the latest
			// entry for the tag. With no match it falls back to None and MinValue.
			foreach (var s in theStatus.Where(s => s.Key.IdTag == machineId)
										.Where(s => s.Value != null)
										.OrderByDescending(s => s.Key.TimeStamp)
										.Select(s => new StatusInfo { Status = s.Value.Progress, TimeStamp = s.Key.TimeStamp }))
				return s;
			return new StatusInfo { Status = AsyncProgressState.None, TimeStamp = DateTime.MinValue };
		}

		protected virtual TResponse PerformDelete(TRequest request)
		{
			// Default for DELETE without an ID: it only echoes the ID back, with no error status.
			var response = new TResponse();

			((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { ID = request.ID };
			return response;
		}

		protected virtual TResponse PerformGet(TRequest request)
		{
			var response = new TResponse();

			((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { Progress = AsyncProgressState.None, ID = request.ID };
			return response;
		}

		protected virtual TRequest FillOngoingStatus(TRequest request)
		{
			return request;
		}

		protected bool GetLastOperationForIDTag(string idTag, out StatusIDType stat)
		{
			// Same newest-first search, but it returns the key. On a miss, stat is a key with an
			// empty tag and MinValue.
			foreach (var s in theStatus.Where(s => s.Key.IdTag == idTag)
										.Where(s => s.Value != null)
										.OrderByDescending(s => s.Key.TimeStamp))
			{
				stat = s.Key;
				return true;
			}
			stat = new StatusIDType("");
			return false;
		}

		protected IEnumerable<StatusIDType> GetLastOperationKeys(TRequest request)
		{
			// Keeps entries from the last 24 hours that FilterOperationType does not exclude. They
			// are ordered newest first and then reduced to distinct tags, so QUERYALL yields one
			// ID per tag.
			var cutOff = DateTime.Now - TimeSpan.FromHours(24);

			return theStatus.Where(s => s.Value != null)
							.Where(s => s.Key.TimeStamp >= cutOff)
							.Where(s => !FilterOperationType(request, s.Value))
							.OrderByDescending(s => s.Key.TimeStamp)
							.Select(s => s.Key)
							.DistinctBy(s => s.IdTag);
		}

		protected sealed override TResponse ProcessGet(TRequest request)
		{
			// A null ID goes to PerformGet. "QUERYALL" lists recent IDs. "QUERY" returns the
			// latest entry for this request's tag. Any other value is parsed as an operation ID.
			if (request.ID != null)
			{
				if (request.ID == "QUERYALL")
				{
					IEnumerable<string> data = (from x in GetLastOperationKeys(request) select x.ToString()).ToList();
					return new TResponse { AsyncIDs = data.ToList() };
				}
				if (request.ID == "QUERY")
				{
					StatusIDType maxTimestamp;
					if (GetLastOperationForIDTag(GetIDTag(request), out maxTimestamp))
					{
						var response = new TResponse();
						((IHasAsyncInfoStatus<TRequest>)response).Info = FillOngoingStatus(theStatus[maxTimestamp]);
						return response;
					}
					else
					{
						var response = new TResponse();
						((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { Progress = AsyncProgressState.None };
						return response;
					}
				}

				var operationStatusID = new StatusIDType(request.ID);
				if (theStatus.ContainsKey(operationStatusID))
				{
					TRequest stat = theStatus[operationStatusID];
					// Only the ID, progress and error fields are copied into the reply, so other
					// stored fields stay out of it.
					var response = new TResponse();
					((IHasAsyncInfoStatus<TRequest>)response).Info = FillOngoingStatus(new TRequest
					                                           	{
					                                           		ID = request.ID,
					                                           		Progress = stat.Progress,
					                                           		ErrorMessage = stat.ErrorMessage,
					                                           		ErrorCode = stat.ErrorCode
					                                           	});
					return response;
				}
				else
				{
					var response = new TResponse { ResponseStatus = new ResponseStatus { ErrorCode = "Invalid async operation ID", Message = "Invalid async operation ID: " + request.ID } };
					((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { Progress = AsyncProgressState.None, ID = request.ID };
					return response;
				}
			}
			else
				return PerformGet(request);
		}

		protected virtual bool FilterOperation(string key, TRequest request)
		{
			return false;
		}

		protected virtual bool FilterOperationType(TRequest filter, TRequest originalRequest)
		{
			return false;
		}

		protected virtual TRequest RemoveSecurityInfo(TRequest request)
		{
			return request;
		}

		protected virtual void PerformPut(TRequest request)
		{}

		protected virtual bool IsValidOperation(TRequest request, out string errMsg)
		{
			errMsg = "";
			return true;
		}

		protected virtual string GetIDTag(TRequest request)
		{
			return string.Empty;
		}

		protected virtual StatusIDType GenerateID(TRequest request)
		{
			return GenerateID(GetIDTag(request));
		}

		protected StatusIDType GenerateID(string prefix)
		{
			return new StatusIDType(prefix, DateTimeEx.Now.ToUniversalTime());
		}

		protected sealed override TResponse ProcessDelete(TRequest request)
		{
			if (request.ID != null)
			{
				// Parses the ID the same way ProcessGet does, so IDs returned by PUT or QUERYALL
				// round-trip.
				var operationStatusID = new StatusIDType(request.ID);
				if (theStatus.ContainsKey(operationStatusID))
				{
					var req = theStatus[operationStatusID];

					// Only NotStarted and Running block deletion. Every other state, Started
					// included, goes on to removal.
					if (req.Progress == AsyncProgressState.NotStarted || req.Progress == AsyncProgressState.Running)
					{
						var response = new TResponse();
						((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { ID = request.ID };
						response.ResponseStatus = new ResponseStatus { ErrorCode = "OngoingOperation" };
						return response;
					}
					// TryRemove can still fail if another thread removed the entry after the
					// ContainsKey check, and that case is reported as DeleteFailed.
					if (theStatus.TryRemove(operationStatusID, out req))
					{
						var response = new TResponse();
						((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { ID = request.ID };
						return response;
					}
					else
					{
						var response = new TResponse();
						((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { ID = request.ID };
						response.ResponseStatus = new ResponseStatus { ErrorCode = "DeleteFailed" };
						return response;
					}
				}
				else
				{
					var response = new TResponse { ResponseStatus = new ResponseStatus { ErrorCode = "Invalid async operation ID", Message = "Invalid async operation ID: " + request.ID } };
					((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { ID = request.ID };
					return response;
				}
			}
			else
				return PerformDelete(request);
		}

		protected sealed override TResponse ProcessPut(TRequest request)
		{
			string errMsg;

			// Validation runs before the busy check, so an invalid request is rejected even while
			// another operation runs.
			if (!IsValidOperation(request, out errMsg))
				return new TResponse { ResponseStatus = new ResponseStatus { ErrorCode = "Invalid request", Message = errMsg } };
			// Any entry not Finished or Failed blocks a new PUT unless FilterOperation excludes it
			// by its key string. With the default filter, only one operation can be unfinished
			// across all tags, and entries in state None also block here.
			if (theStatus.Where(s => s.Value.Progress != AsyncProgressState.Finished && s.Value.Progress != AsyncProgressState.Failed && !FilterOperation(s.Key.ToString(), request)).Any())
				return new TResponse { ResponseStatus = new ResponseStatus { ErrorCode = "Already running", Message = "An operation is already being performed with that key" } };

			// The key comes from the tag and the current UTC time. Its text is written into
			// request.ID before the request is stored, so the stored entry carries its own ID.
			var theOperationID = GenerateID(request);
			request.ID = theOperationID.ToString();
			theStatus[theOperationID] = RemoveSecurityInfo(request);
			var req = theStatus[theOperationID];
			req.Progress = AsyncProgressState.NotStarted;

			// The task marks the entry Started and runs PerformPut. Any exception marks it Failed,
			// with an empty ErrorCode and the exception message. This method sets neither Running
			// nor Finished.
			Task.Factory.StartNew(() =>
			                      {
										TRequest r;
										
										try
										{
											r = theStatus[theOperationID];
											r.Progress = AsyncProgressState.Started;
											PerformPut(request);
										}
										catch (Exception ex)
										{
											r = theStatus[theOperationID];
											r.Progress = AsyncProgressState.Failed;
											r = theStatus[theOperationID];
											r.ErrorCode = string.Empty;
											r = theStatus[theOperationID];
											r.ErrorMessage = ex.Message;
										}
			                      });

			// The task runs concurrently, so the progress read here may be NotStarted, Started or
			// a later state.
			var response = new TResponse();
			((IHasAsyncInfoStatus<TRequest>)response).Info = new TRequest { Progress = theStatus[theOperationID].Progress, ID = theOperationID.ToString() };
			return response;
		}
	}
}
