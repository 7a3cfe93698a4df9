using System;
using Grpc.Core;
using Rtspstream;
using UnityEngine;

namespace MrGrpcStreamView
{
	public class GrpcStreamClient
	{
		private const int CALL_TIMEOUT_SEC = 3;
		private readonly Rtspstream.Rtspstream.RtspstreamClient client;

		public GrpcStreamClient(Rtspstream.Rtspstream.RtspstreamClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// Throws when the box does not answer in time; the caller catches it.
		/// </summary>
		public CheckData GetCheckStreaming(AuthToken token)
		{
			return client.GetCheckStreaming(token, deadline: DateTime.UtcNow.AddSeconds(CALL_TIMEOUT_SEC));
		}

		/// <summary>
		/// Null when the call fails.
		/// </summary>
		public StreamData GetStreaming(AuthToken token)
		{
			try
			{
				return client.GetStreaming(token, deadline: DateTime.UtcNow.AddSeconds(CALL_TIMEOUT_SEC));
			}
			catch (RpcException ex)
			{
				Debug.LogError($"GetStreaming failed : {ex.Status}");
				return null;
			}
		}
	}
}
