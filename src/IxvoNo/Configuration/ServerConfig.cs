/*
 * Asset listing socket and web socket server addresses, with connection timing and packet size
 * limits.
 */
using System;
using UnityEngine;

namespace IxvoNo.Configuration
{
	[Serializable]
	public class ServerConfig : ScriptableObject
	{
		[Serializable]
		public struct Address
		{
			public string extName;
			/// <summary>
			/// Ports are ushort, so they range from 0 to 65535.
			/// </summary>
			public ushort extPort;
			public bool isBehindSocks5Gate;
			public string intName;
			public ushort intPort;

			/// <summary>
			/// Without the socks5 flag only the external endpoint is shown: extName "a", extPort 80
			/// gives "a:80". With the flag, the internal target is appended in brackets.
			/// </summary>
			public override string ToString()
			{
				if (isBehindSocks5Gate)
				{
					return $"{extName}:{extPort} (socks5 command: {intName}:{intPort})";
				}
				return $"{extName}:{extPort}";
			}
		}

		public Address[] socketServers;
		public Address[] webSocketServers;
		public bool useWebSocketInMacBuild;
		public byte databaseInstanceId;

		public float waitForConnectionMaxTime = 5f;
		/// <summary>
		/// 8 * 1024 = 8192 bytes.
		/// </summary>
		public int outgoingChunkSize = 8 * 1024;
		/// <summary>
		/// 25 &lt;&lt; 20 = 25 × 1,048,576 = 26,214,400 bytes.
		/// </summary>
		public int maxPacketSize = 25 << 20; // 25Mb
		public float secondsWaitBeforeTimeoutEvent = 15f;
		public float secondsBetweenPings = 10f;
		public float secondsBeforeNextServerAttempt = 1f;
		public float secondsBeforeStartServerListFromBeginning = 15f;

		/// <summary>
		/// Starts from Unity's object string, then adds one line per socket server, one per web
		/// socket server, and the database instance.
		/// </summary>
		public override string ToString()
		{
			var result = base.ToString();
			result += Environment.NewLine;
			foreach (var socketServer in socketServers)
			{
				result += $"socket: {socketServer}{Environment.NewLine}";
			}
			foreach (var webSocketServer in webSocketServers)
			{
				result += $"web socket: {webSocketServer}{Environment.NewLine}";
			}
			result += $"Database instance: {databaseInstanceId}{Environment.NewLine}";
			return result;
		}
	}
}
