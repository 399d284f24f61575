// Stand-in for Steam's lobbies (part of the Steamworks.NET stand-in): the owner's process serves the lobby
// on a loopback TCP port chosen by the OS, and the port is in the lobby id, so another process on this
// machine joins by the id alone. The owner is the hub: members hold a mirror that the hub keeps in step,
// and messages between members pass through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks
{
	// One TCP link between a member and the owner. A frame is an int length and a body whose first byte
	// is the frame type; a reader thread queues each frame for the game's thread.
	internal sealed class Link
	{
		public readonly TcpClient Client;

		public Link(TcpClient client) { Client = client; }

		public void Send(byte[] body)
		{
			lock (this)
			{
				try
				{
					Stream stream = Client.GetStream();
					stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
					stream.Write(body, 0, body.Length);
				}
				catch (Exception)
				{
					// a dead link is reported by its reader
				}
			}
		}

		public void Close()
		{
			try
			{
				Client.Client.Shutdown(SocketShutdown.Send);
			}
			catch (Exception)
			{
			}
			Client.Close();
		}

		// The first frame (Hello or the answer to it) must come within 10 seconds.
		public void Read()
		{
			try
			{
				Client.ReceiveTimeout = 10000;
				BinaryReader reader = new BinaryReader(Client.GetStream());
				while (true)
				{
					int length = reader.ReadInt32();
					byte[] body = length > 0 && length < (64 << 20) ? reader.ReadBytes(length) : null;
					if (body == null || body.Length != length)
						break;
					Client.ReceiveTimeout = 0;
					SteamCore.Inbox.Enqueue(new KeyValuePair<Link, byte[]>(this, body));
				}
			}
			catch (Exception)
			{
			}
			SteamCore.Inbox.Enqueue(new KeyValuePair<Link, byte[]>(this, null));
		}

		public static void Start(ThreadStart body)
		{
			new Thread(body) { IsBackground = true }.Start();
		}
	}

	internal sealed class LobbyMember
	{
		public ulong Id;
		public Dictionary<string, string> Data = new Dictionary<string, string>();
		// the member's link, on the owner's side only
		public Link Link;
	}

	internal static class Loopback
	{
		// Steam's lobby id shape (chat account, lobby instance); the account id is a random tag and the port.
		private const ulong LobbyBase = 0x0186000000000000UL;
		private const byte Hello = 1, Welcome = 2, Reject = 3, Entered = 4, Left = 5, LobbyData = 6, MemberData = 7, Message = 8;
		// EChatRoomEnterResponse and EChatMemberStateChange values
		private const uint DoesntExist = 2, NotAllowed = 3, Full = 4, Error = 5, MemberLeft = 2, MemberDisconnected = 4;

		// 0 when in no lobby
		public static ulong LobbyId;
		public static ulong OwnerId;
		// members in join order, the owner first
		public static readonly List<LobbyMember> Members = new List<LobbyMember>();
		public static readonly Dictionary<string, string> Data = new Dictionary<string, string>();
		public static bool Joinable;
		private static int MaxMembers;
		private static TcpListener Listener;
		// a member's link to the owner, from JoinLobby on
		private static Link Hub;
		private static ulong Joining;
		private static SteamAPICall_t JoinCall;

		public static bool IsOwner { get { return LobbyId != 0 && OwnerId == SteamCore.UserId; } }

		public static bool Holds(CSteamID lobby) { return LobbyId != 0 && lobby.m_SteamID == LobbyId; }

		public static LobbyMember Find(ulong id) { return Members.Find(m => m.Id == id); }

		public static SteamAPICall_t Create(int maxMembers)
		{
			Leave();
			SteamAPICall_t call = SteamCore.NewCall();
			try
			{
				TcpListener listener = Listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				int port = ((IPEndPoint)listener.LocalEndpoint).Port;
				LobbyId = LobbyBase | ((ulong)Random.Shared.Next(1, 0x10000) << 16) | (uint)port;
				OwnerId = SteamCore.UserId;
				MaxMembers = maxMembers;
				Joinable = true;
				Members.Add(new LobbyMember { Id = OwnerId });
				Link.Start(delegate
				{
					try
					{
						while (true)
						{
							Link link = new Link(listener.AcceptTcpClient());
							Link.Start(link.Read);
						}
					}
					catch (Exception)
					{
						// the listener stopped
					}
				});
				SteamCore.Complete(call, new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = LobbyId });
				SteamCore.Post(new LobbyEnter_t { m_ulSteamIDLobby = LobbyId, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
			}
			catch (SocketException)
			{
				Leave();
				SteamCore.Complete(call, new LobbyCreated_t { m_eResult = (EResult)2 });
			}
			return call;
		}

		public static SteamAPICall_t Join(ulong lobby)
		{
			Leave();
			JoinCall = SteamCore.NewCall();
			int port = (int)(lobby & 0xFFFF);
			if ((lobby & 0xFFFFFFFF00000000UL) != LobbyBase || port == 0)
			{
				EnterResult(JoinCall, lobby, DoesntExist);
				return JoinCall;
			}
			Joining = lobby;
			Link link = Hub = new Link(new TcpClient());
			Link.Start(delegate
			{
				try
				{
					link.Client.Connect(IPAddress.Loopback, port);
				}
				catch (Exception)
				{
					SteamCore.Inbox.Enqueue(new KeyValuePair<Link, byte[]>(link, null));
					return;
				}
				link.Send(Frame(Hello, w => { w.Write(lobby); w.Write(SteamCore.UserId); w.Write(SteamCore.UserName); }));
				link.Read();
			});
			return JoinCall;
		}

		// The owner's leaving ends the lobby for everyone.
		public static void Leave()
		{
			if (IsOwner)
			{
				byte[] left = Frame(Left, w => { w.Write(OwnerId); w.Write(MemberLeft); });
				foreach (LobbyMember member in Members)
				{
					if (member.Link != null)
					{
						member.Link.Send(left);
						member.Link.Close();
					}
				}
			}
			else if (Hub != null && LobbyId != 0)
				Hub.Send(Frame(Left, w => { w.Write(SteamCore.UserId); w.Write(MemberLeft); }));
			if (Hub != null)
				Hub.Close();
			if (Listener != null)
				Listener.Stop();
			Hub = null;
			Listener = null;
			LobbyId = OwnerId = Joining = 0;
			Members.Clear();
			Data.Clear();
		}

		public static void SetData(string key, string value)
		{
			Data[key] = value;
			Broadcast(Frame(LobbyData, w => { w.Write(key); w.Write(value); }), null);
			SteamCore.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = LobbyId });
		}

		public static void SetMemberData(string key, string value)
		{
			LobbyMember self = Find(SteamCore.UserId);
			self.Data[key] = value;
			byte[] frame = Frame(MemberData, w => { w.Write(self.Id); w.Write(key); w.Write(value); });
			if (IsOwner)
				Broadcast(frame, null);
			else if (Hub != null)
				Hub.Send(frame);
			SteamCore.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = LobbyId });
		}

		// Sends a message to a member's process, through the owner; false when it is not in this lobby.
		public static bool Send(ulong to, int channel, byte[] data)
		{
			LobbyMember target = LobbyId == 0 ? null : Find(to);
			if (target == null)
				return false;
			if (to == SteamCore.UserId)
				SteamNetworkingMessages.Deliver(to, channel, data);
			else if (IsOwner)
				target.Link.Send(MessageFrame(SteamCore.UserId, channel, data));
			else if (Hub != null)
				Hub.Send(MessageFrame(to, channel, data));
			return true;
		}

		// Runs on the game's thread for each frame the links read (null: the link closed).
		public static void Handle(Link link, byte[] frame)
		{
			try
			{
				if (link == Hub)
					HandleFromOwner(frame);
				else if (IsOwner)
					HandleFromMember(link, frame);
				else
					link.Close();
			}
			catch (Exception)
			{
				// a malformed frame: not one of ours
				link.Close();
			}
		}

		private static void HandleFromMember(Link link, byte[] frame)
		{
			LobbyMember member = Members.Find(m => m.Link == link);
			if (frame == null)
			{
				if (member != null)
					Remove(member, MemberDisconnected);
				return;
			}
			BinaryReader r = new BinaryReader(new MemoryStream(frame));
			byte type = r.ReadByte();
			if (member == null)
			{
				if (type != Hello)
				{
					link.Close();
					return;
				}
				ulong lobby = r.ReadUInt64(), id = r.ReadUInt64();
				string name = r.ReadString();
				uint response = lobby != LobbyId ? DoesntExist : !Joinable ? NotAllowed : Members.Count >= MaxMembers ? Full : Find(id) != null ? Error : (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
				if (response != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
				{
					link.Send(Frame(Reject, w => w.Write(response)));
					link.Close();
					return;
				}
				SteamCore.Names[id] = name;
				Broadcast(Frame(Entered, w => { w.Write(id); w.Write(name); }), null);
				Members.Add(new LobbyMember { Id = id, Link = link });
				link.Send(Frame(Welcome, WriteSnapshot));
				ChatUpdate(id, (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered);
				return;
			}
			if (type == Left)
				Remove(member, MemberLeft);
			else if (type == MemberData)
			{
				r.ReadUInt64();
				string key = r.ReadString(), value = r.ReadString();
				member.Data[key] = value;
				Broadcast(Frame(MemberData, w => { w.Write(member.Id); w.Write(key); w.Write(value); }), member);
				SteamCore.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = LobbyId });
			}
			else if (type == Message)
			{
				ulong to = r.ReadUInt64();
				int channel = r.ReadInt32();
				byte[] data = r.ReadBytes(r.ReadInt32());
				LobbyMember target = Find(to);
				if (to == SteamCore.UserId)
					SteamNetworkingMessages.Deliver(member.Id, channel, data);
				else if (target != null)
					target.Link.Send(MessageFrame(member.Id, channel, data));
			}
		}

		private static void HandleFromOwner(byte[] frame)
		{
			if (frame == null)
			{
				Hub.Close();
				Hub = null;
				if (LobbyId == 0)
					EnterResult(JoinCall, Joining, DoesntExist);
				else if (Find(OwnerId) != null)
				{
					// the owner's process is gone
					Members.Remove(Find(OwnerId));
					ChatUpdate(OwnerId, MemberDisconnected);
				}
				Joining = 0;
				return;
			}
			BinaryReader r = new BinaryReader(new MemoryStream(frame));
			byte type = r.ReadByte();
			if (type == Reject)
			{
				EnterResult(JoinCall, Joining, r.ReadUInt32());
				Hub.Close();
				Hub = null;
				Joining = 0;
			}
			else if (type == Welcome)
			{
				LobbyId = Joining;
				Joining = 0;
				OwnerId = r.ReadUInt64();
				for (int n = r.ReadInt32(); n > 0; n--)
					Data[r.ReadString()] = r.ReadString();
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					LobbyMember member = new LobbyMember { Id = r.ReadUInt64() };
					SteamCore.Names[member.Id] = r.ReadString();
					for (int d = r.ReadInt32(); d > 0; d--)
						member.Data[r.ReadString()] = r.ReadString();
					Members.Add(member);
				}
				EnterResult(JoinCall, LobbyId, (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess);
			}
			else if (type == Entered)
			{
				ulong id = r.ReadUInt64();
				SteamCore.Names[id] = r.ReadString();
				Members.Add(new LobbyMember { Id = id });
				ChatUpdate(id, (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered);
			}
			else if (type == Left)
			{
				ulong id = r.ReadUInt64();
				Members.Remove(Find(id));
				ChatUpdate(id, r.ReadUInt32());
			}
			else if (type == LobbyData)
			{
				Data[r.ReadString()] = r.ReadString();
				SteamCore.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = LobbyId });
			}
			else if (type == MemberData)
			{
				LobbyMember member = Find(r.ReadUInt64());
				string key = r.ReadString(), value = r.ReadString();
				if (member != null)
					member.Data[key] = value;
				SteamCore.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = LobbyId });
			}
			else if (type == Message)
			{
				ulong from = r.ReadUInt64();
				int channel = r.ReadInt32();
				SteamNetworkingMessages.Deliver(from, channel, r.ReadBytes(r.ReadInt32()));
			}
		}

		private static void Remove(LobbyMember member, uint change)
		{
			Members.Remove(member);
			member.Link.Close();
			Broadcast(Frame(Left, w => { w.Write(member.Id); w.Write(change); }), null);
			ChatUpdate(member.Id, change);
		}

		private static void WriteSnapshot(BinaryWriter w)
		{
			w.Write(OwnerId);
			WriteData(w, Data);
			w.Write(Members.Count);
			foreach (LobbyMember member in Members)
			{
				w.Write(member.Id);
				w.Write(SteamFriends.GetFriendPersonaName(new CSteamID(member.Id)));
				WriteData(w, member.Data);
			}
		}

		private static void WriteData(BinaryWriter w, Dictionary<string, string> data)
		{
			w.Write(data.Count);
			foreach (KeyValuePair<string, string> pair in data)
			{
				w.Write(pair.Key);
				w.Write(pair.Value);
			}
		}

		private static void Broadcast(byte[] frame, LobbyMember except)
		{
			foreach (LobbyMember member in Members)
				if (member.Link != null && member != except)
					member.Link.Send(frame);
		}

		private static void ChatUpdate(ulong id, uint change)
		{
			SteamCore.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = LobbyId, m_ulSteamIDUserChanged = id, m_rgfChatMemberStateChange = change });
		}

		private static void EnterResult(SteamAPICall_t call, ulong lobby, uint response)
		{
			SteamCore.Complete(call, new LobbyEnter_t { m_ulSteamIDLobby = lobby, m_EChatRoomEnterResponse = response });
		}

		private static byte[] MessageFrame(ulong id, int channel, byte[] data)
		{
			return Frame(Message, w => { w.Write(id); w.Write(channel); w.Write(data.Length); w.Write(data); });
		}

		private static byte[] Frame(byte type, Action<BinaryWriter> write)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(type);
			write(w);
			w.Flush();
			return stream.ToArray();
		}
	}

	public static class SteamMatchmaking
	{
		/// <summary>
		/// eLobbyType is ignored here, so any process on this machine that has the lobby id may
		/// join, whereas in Steam the lobby type decides who can find and join the lobby.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) { return Loopback.Create(cMaxMembers); }
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) { return Loopback.Join(steamIDLobby.m_SteamID); }

		/// <summary>
		/// When the owner leaves, every member's link is closed and the lobby ends; in Steam,
		/// ownership passes to a member who stays.
		/// </summary>
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			if (Loopback.Holds(steamIDLobby))
				Loopback.Leave();
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
		{
			return Loopback.Holds(steamIDLobby) ? new CSteamID(Loopback.OwnerId) : CSteamID.Nil;
		}

		/// <summary>
		/// Only the lobby this process is in gives data here, and any other id gives ""; Steam also
		/// answers for lobbies it knows from a lobby list or a data request.
		/// </summary>
		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			string value;
			return Loopback.Holds(steamIDLobby) && Loopback.Data.TryGetValue(pchKey, out value) ? value : "";
		}

		// Only the owner sets lobby data, as in Steam.
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			if (!Loopback.Holds(steamIDLobby) || !Loopback.IsOwner)
				return false;
			Loopback.SetData(pchKey, pchValue);
			return true;
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			if (!Loopback.Holds(steamIDLobby) || !Loopback.IsOwner)
				return false;
			Loopback.Joinable = bLobbyJoinable;
			return true;
		}

		public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			if (Loopback.Holds(steamIDLobby))
				Loopback.SetMemberData(pchKey, pchValue);
		}

		public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
		{
			LobbyMember member = Loopback.Holds(steamIDLobby) ? Loopback.Find(steamIDUser.m_SteamID) : null;
			string value;
			return member != null && member.Data.TryGetValue(pchKey, out value) ? value : "";
		}

		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			return Loopback.Holds(steamIDLobby) ? Loopback.Members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			bool inRange = Loopback.Holds(steamIDLobby) && iMember >= 0 && iMember < Loopback.Members.Count;
			return inRange ? new CSteamID(Loopback.Members[iMember].Id) : CSteamID.Nil;
		}
	}
}
