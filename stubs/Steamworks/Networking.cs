// Stand-in for SteamNetworkingMessages (part of the Steamworks.NET stand-in): messages travel between the
// members of the loopback lobby, reliable and in order whatever the flags, and are handed out as
// unmanaged SteamNetworkingMessage_t blocks.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Steamworks
{
	public struct SteamNetworkingIdentity
	{
		private ulong m_steamID64;

		public void SetSteamID(CSteamID steamID) { m_steamID64 = steamID.m_SteamID; }
		public CSteamID GetSteamID() { return new CSteamID(m_steamID64); }
	}

	// Allocated as one block with its data right after it; Release frees the block.
	public struct SteamNetworkingMessage_t
	{
		public IntPtr m_pData;
		public int m_cbSize;
		public SteamNetworkingIdentity m_identityPeer;

		public static SteamNetworkingMessage_t FromIntPtr(IntPtr ptr) { return Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptr); }
		public static void Release(IntPtr ptr) { Marshal.FreeHGlobal(ptr); }
	}

	public static class SteamNetworkingMessages
	{
		private static readonly Dictionary<int, Queue<IntPtr>> Channels = new Dictionary<int, Queue<IntPtr>>();
		private static readonly HashSet<ulong> Accepted = new HashSet<ulong>();
		private static readonly HashSet<ulong> Requested = new HashSet<ulong>();
		// Messages from peers whose session is not accepted yet, in arrival order.
		private static readonly List<KeyValuePair<ulong, KeyValuePair<int, IntPtr>>> Held = new List<KeyValuePair<ulong, KeyValuePair<int, IntPtr>>>();

		// Sending to a peer accepts its session, as in Steam.
		public static EResult SendMessageToUser(ref SteamNetworkingIdentity identityRemote, IntPtr pubData, uint cubData, int nSendFlags, int nRemoteChannel)
		{
			ulong to = identityRemote.GetSteamID().m_SteamID;
			byte[] data = new byte[cubData];
			Marshal.Copy(pubData, data, 0, data.Length);
			Accept(to);
			return Loopback.Send(to, nRemoteChannel, data) ? EResult.k_EResultOK : EResult.k_EResultInvalidParam;
		}

		public static int ReceiveMessagesOnChannel(int nLocalChannel, IntPtr[] ppOutMessages, int nMaxMessages)
		{
			Queue<IntPtr> queue;
			int count = 0;
			if (Channels.TryGetValue(nLocalChannel, out queue))
				while (count < nMaxMessages && queue.Count > 0)
					ppOutMessages[count++] = queue.Dequeue();
			return count;
		}

		// Accepting ahead of a request is allowed too.
		public static bool AcceptSessionWithUser(ref SteamNetworkingIdentity identityRemote)
		{
			Accept(identityRemote.GetSteamID().m_SteamID);
			return true;
		}

		// Drops the session and held messages; the next message from the peer asks again.
		public static bool CloseSessionWithUser(ref SteamNetworkingIdentity identityRemote)
		{
			ulong peer = identityRemote.GetSteamID().m_SteamID;
			Accepted.Remove(peer);
			Requested.Remove(peer);
			foreach (KeyValuePair<ulong, KeyValuePair<int, IntPtr>> held in Held)
				if (held.Key == peer)
					Marshal.FreeHGlobal(held.Value.Value);
			Held.RemoveAll(held => held.Key == peer);
			return true;
		}

		private static void Accept(ulong peer)
		{
			if (!Accepted.Add(peer))
				return;
			foreach (KeyValuePair<ulong, KeyValuePair<int, IntPtr>> held in Held)
				if (held.Key == peer)
					Enqueue(held.Value.Key, held.Value.Value);
			Held.RemoveAll(held => held.Key == peer);
		}

		// A message read from a peer; the first one without an accepted session posts a session request.
		internal static void Deliver(ulong from, int channel, byte[] data)
		{
			int header = Marshal.SizeOf<SteamNetworkingMessage_t>();
			IntPtr block = Marshal.AllocHGlobal(header + data.Length);
			SteamNetworkingMessage_t message = new SteamNetworkingMessage_t { m_pData = block + header, m_cbSize = data.Length };
			message.m_identityPeer.SetSteamID(new CSteamID(from));
			Marshal.StructureToPtr(message, block, false);
			Marshal.Copy(data, 0, message.m_pData, data.Length);
			if (Accepted.Contains(from))
				Enqueue(channel, block);
			else
			{
				Held.Add(new KeyValuePair<ulong, KeyValuePair<int, IntPtr>>(from, new KeyValuePair<int, IntPtr>(channel, block)));
				if (Requested.Add(from))
					SteamCore.Post(new SteamNetworkingMessagesSessionRequest_t { m_identityRemote = message.m_identityPeer });
			}
		}

		private static void Enqueue(int channel, IntPtr block)
		{
			Queue<IntPtr> queue;
			if (!Channels.TryGetValue(channel, out queue))
				Channels[channel] = queue = new Queue<IntPtr>();
			queue.Enqueue(block);
		}
	}
}
