using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using Steamworks;
using SDL3;

namespace PlainSight
{
	// the online lobby. everyone walks their ninja around one room with a
	// statue and a ready circle. standing in the circle is how you say
	// you're ready; once two or more players are all in it, a countdown
	// runs and the host sends everyone to game select.
	public class LobbyScreen : GameScreen
	{
		public static readonly Color[] SlotColors = Player.SlotColors;

		Texture2D AButton { get { return ButtonGlyphs.Get(Buttons.A); } }
		Texture2D BButton { get { return ButtonGlyphs.Get(Buttons.B); } }
		Texture2D YButton { get { return ButtonGlyphs.Get(Buttons.Y); } }

		// characters are clamped to this box every update
		const float RoomHalfWidth = 600f;
		const float RoomHalfHeight = 320f;

		// a toast floats over whatever's showing for a few seconds. local
		// overlay only, so nothing to sync; the timer counts down in Update.
		const float ToastDurationMilliseconds = 3000f;
		const float ToastFadeMilliseconds = 500f;

		const int ReadyCircleRadius = 150;

		enum LobbyState
		{
			WaitingForInvite,
			Connecting,
			Active,
			Failed
		}

		LobbyState CurrentLobbyState;

		// one per player in the lobby
		class LobbyAvatar
		{
			public NetworkPlayer NetPlayer;
			public Ninja Character;
			public NetMovementReceiver Movement = new NetMovementReceiver();
		}
		List<LobbyAvatar> Avatars = new List<LobbyAvatar>();

		// last seen ready state per player, so a remote player readying up
		// rings the bell once
		Dictionary<CSteamID, bool> LastReadyStates = new Dictionary<CSteamID, bool>();

		string ErrorText;
		string StatusMessage;

		Camera2D camera;
		Texture2D LevelBackground;
		Texture2D ReadyCircleTexture;
		Texture2D BlankTexture;
		SpriteFont font;

		// the join-by-code box. active while waiting for an invite - see
		// SetJoinCodeInputActive.
		string JoinCodeText = "";
		string JoinCodeError;
		bool JoinCodeInputActive;
		const int MaxJoinCodeLength = 20;

		string ToastMessage;
		float ToastMillisecondsRemaining;

		NetMovementSender MovementSender = new NetMovementSender();
		readonly MoveKeyFilter MoveFilter = new MoveKeyFilter();

		// the statue and characters, sorted back to front every frame - the
		// list is reused rather than allocated per frame.
		List<Character> DrawList = new List<Character>();

		// counts down while everyone's ready; -1 means "don't show the
		// countdown at all".
		float ReadyCountdownMilliseconds = -1f;

		// whether the local character is standing in the ready circle
		bool InReadyCircle;

		// the host sends the go-signal once per lobby
		bool SentGoToGameSelect = false;

		// scenery character standing in the ready circle
		Statue ReadyStatue;

		// countdown length, and how long Connecting shows only the background
		// before the connecting text appears
		const int ReadyCountdownDurationMilliseconds = 3000;
		const int ConnectingTextDelayMilliseconds = 1500;
		float ConnectingMilliseconds = 0f;

		// translatable strings, replaced below for Simplified Chinese
		string WaitingForInviteText = "Waiting for a Steam invite...\nAsk your friend to invite you from their lobby.";
		string ConnectingText = "Connecting...";
		string InviteText = "Invite Friends";
		string LeaveText = "Leave";
		string HostTagText = "(host)";
		string StartingInText = "Starting in ";
		string JoinCodePromptText = "Or, paste a Steam lobby code here:";
		string JoinCodeInvalidText = "Enter a valid code.";
		string ToastCodeCopiedText = "Lobby code copied to clipboard!";

		// center of the ready circle, relative to the middle of the screen
		static readonly Vector2 ReadyCircleCenter = new Vector2(350, 0);

		public LobbyScreen()
			: this(null)
		{
		}

		public LobbyScreen(string statusMessage)
		{
			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);
			StatusMessage = statusMessage;
			if (Globals.Language == "schinese")
			{
				WaitingForInviteText = "等待 Steam 邀请...\n请让好友从他们的大厅邀请你。";
				ConnectingText = "连接中...";
				InviteText = "邀请好友";
				LeaveText = "离开";
				HostTagText = "(房主)";
				StartingInText = "开始倒计时 ";
				JoinCodePromptText = "或者，在此输入 Steam 大厅代码：";
				JoinCodeInvalidText = "请输入有效的代码。";
				ToastCodeCopiedText = "大厅代码已复制到剪贴板！";
			}
		}

		public override void LoadContent()
		{
			base.LoadContent();

			InputState.KeyboardPlayerActive = true;

			LevelBackground = Globals.ContentManager.Load<Texture2D>(@"images\floor");
			ReadyCircleTexture = Globals.ContentManager.Load<Texture2D>(@"images\circle2");
			BlankTexture = Globals.ContentManager.Load<Texture2D>(@"images\blank");

			Effects.BellSound = Globals.ContentManager.Load<SoundEffect>(@"sounds\bell");

			font = ScreenManager.GameFont;

			ReadyStatue = new Statue();
			ReadyStatue.Position = ReadyCircleCenter;
			Effects.StatueBeams = Globals.ContentManager.Load<ParticleEffect>(@"particles\statuebeams");
			Effects.StatueBeams.Initialise();
			Effects.StatueBeams.LoadContent(Globals.ContentManager);
			if (!Effects.ParticleManager.Contains(Effects.StatueBeams))
				Effects.ParticleManager.Add(Effects.StatueBeams);

			// The lobby is a fixed 1280x720 world; zoom/position clamps keep the camera still.
			camera = new Camera2D(ScreenManager.GraphicsDevice, ScreenManager.PictureWidth, ScreenManager.PictureHeight);
			camera.MinZoom = 1f;
			camera.MaxZoom = 1f;
			camera.MinPosition = Vector2.Zero;
			camera.MaxPosition = Vector2.Zero;
			camera.SetTargetZoom(1f, 0f);
			camera.SetTargetPosition(Vector2.Zero, 0f);

			NetworkManager.LobbyEntered += OnLobbyEntered;
			NetworkManager.LobbyJoinFailed += OnLobbyJoinFailed;
			NetworkManager.PlayerListChanged += OnPlayerListChanged;
			NetworkManager.SessionEnded += OnSessionEnded;
			NetworkManager.MessageReceived += OnMessageReceived;

			if (NetworkManager.IsOnline)
			{
				CurrentLobbyState = LobbyState.Active;
				// back from game select the room's still open
				NetworkManager.SetReady(false);
				NetworkManager.SetJoinable(true);
				SentGoToGameSelect = false;
				RebuildAvatars();
			}
			else if (NetworkManager.State != NetworkManager.SessionState.Offline)
			{
				// a join is already under way - wait for it
				CurrentLobbyState = LobbyState.Connecting;
			}
			else
			{
				CurrentLobbyState = LobbyState.WaitingForInvite;
				SetJoinCodeInputActive(true);
			}
		}

		public override void UnloadContent()
		{
			NetworkManager.LobbyEntered -= OnLobbyEntered;
			NetworkManager.LobbyJoinFailed -= OnLobbyJoinFailed;
			NetworkManager.PlayerListChanged -= OnPlayerListChanged;
			NetworkManager.SessionEnded -= OnSessionEnded;
			NetworkManager.MessageReceived -= OnMessageReceived;
			SetJoinCodeInputActive(false);
			base.UnloadContent();
		}

		// --- network events ---

		void OnLobbyEntered()
		{
			CurrentLobbyState = LobbyState.Active;
			SentGoToGameSelect = false;
			RebuildAvatars();
			// the host copies the lobby code so it can be shared
			if (NetworkManager.IsHost)
			{
				CopyLobbyCodeToClipboard();
				ShowToast(ToastCodeCopiedText);
			}
		}

		void OnLobbyJoinFailed(string reason)
		{
			CurrentLobbyState = LobbyState.Failed;
			ErrorText = reason;
		}

		void OnPlayerListChanged()
		{
			if (CurrentLobbyState != LobbyState.Active)
			{
				return;
			}

			if (NetworkManager.State == NetworkManager.SessionState.Offline)
			{
				// kicked (or the lobby went down under us) - SessionEnded handles it
				return;
			}

			RebuildAvatars();

			// bell for each remote player who has just readied up - the local
			// player's bell is played in Update
			foreach (NetworkPlayer player in NetworkManager.Players)
			{
				bool wasReady;
				LastReadyStates.TryGetValue(player.SteamId, out wasReady);
				if (player.IsReady && !wasReady && !player.IsLocal)
				{
					Effects.BellSound.Play(0.5f, 0f, 0f);
				}
				LastReadyStates[player.SteamId] = player.IsReady;
			}
		}

		void OnSessionEnded(string reason)
		{
			LeaveToPlayModeMenu(reason);
		}

		void OnMessageReceived(NetMessageType type, CSteamID sender, byte[] data)
		{
			if (CurrentLobbyState != LobbyState.Active)
			{
				return;
			}

			if (type == NetMessageType.LobbyCharacterState)
			{
				LobbyAvatar avatar = FindAvatar(sender);
				if (avatar != null)
				{
					avatar.Movement.ApplyMessage(avatar.Character, data);
				}
			}
			if (type == NetMessageType.LobbyAttack)
			{
				LobbyAvatar avatar = FindAvatar(sender);
				if (avatar != null)
				{
					using (BinaryReader avatarReader = new BinaryReader(new MemoryStream(data)))
					{
						Vector2 avatarPosition = new Vector2(avatarReader.ReadSingle(), avatarReader.ReadSingle());
						float avatarFacing = avatarReader.ReadSingle();
						StartAttack(avatar, avatarPosition, avatarFacing);
					}
				}
			}
			// stuns come from the host only - it resolved the hit. the stun
			// message carries the victim's id, position, facing and how long
			// to stay down.
			if (type == NetMessageType.LobbyStun && sender == NetworkManager.HostId)
			{
				using (BinaryReader avatarReader = new BinaryReader(new MemoryStream(data)))
				{
					CSteamID otherNinjaId = new CSteamID(avatarReader.ReadUInt64());
					Vector2 avatarPosition = new Vector2(avatarReader.ReadSingle(), avatarReader.ReadSingle());
					float avatarFacing = avatarReader.ReadSingle();
					int avatarAmountOfTimeStunnedMilliseconds = avatarReader.ReadInt32();
					LobbyAvatar avatar = FindAvatar(otherNinjaId);
					if (avatar != null)
					{
						ApplyStun(avatar, avatarPosition, avatarFacing, avatarAmountOfTimeStunnedMilliseconds);
					}
				}
			}
			// the host's gone to game select - follow
			if (type == NetMessageType.GoToGameSelect && sender == NetworkManager.HostId)
			{
				GoToGameSelect();
			}
		}

		LobbyAvatar FindAvatar(CSteamID id)
		{
			foreach (LobbyAvatar avatar in Avatars)
			{
				if (avatar.NetPlayer.SteamId == id)
				{
					return avatar;
				}
			}

			return null;
		}

		// one avatar per player, in player list order. existing avatars are
		// kept, new players get a fresh ninja.
		void RebuildAvatars()
		{
			List<LobbyAvatar> rebuilt = new List<LobbyAvatar>();

			for (int slot = 0; slot < NetworkManager.Players.Count; slot++)
			{
				NetworkPlayer networkPlayer = NetworkManager.Players[slot];
				LobbyAvatar existing = FindAvatar(networkPlayer.SteamId);

				if (existing == null)
				{
					existing = new LobbyAvatar();
					existing.NetPlayer = networkPlayer;
					existing.Character = new Ninja();
					existing.Character.Position = Utility.GetRandomLocation(-340, -70, 50, 70);
					existing.Character.FacingAngle = (float)Math.PI / 2;
					// player-controlled, not roaming on its own
					existing.Character.IsNPC = false;
				}

				existing.NetPlayer = networkPlayer;
				rebuilt.Add(existing);
			}

			Avatars = rebuilt;
		}

		void CopyLobbyCodeToClipboard()
		{
			SDL.SDL_SetClipboardText("" + (ulong)NetworkManager.LobbyId);
		}

		void ShowToast(string message)
		{
			ToastMessage = message;
			ToastMillisecondsRemaining = ToastDurationMilliseconds;
		}

		// --- join-by-code text entry ---

		// turns the box on or off: flags text entry as active, hooks the
		// text input event and starts or stops text input. turning it off
		// also clears the typed code and any error. also runs from
		// UnloadContent.
		void SetJoinCodeInputActive(bool active)
		{
			if (active == JoinCodeInputActive)
			{
				return;
			}
			JoinCodeInputActive = active;
			InputAccess.TextEntryActive = active;
			if (active)
			{
				TextInputEXT.TextInput += OnJoinCodeTextInput;
				TextInputEXT.StartTextInput();
			}
			else
			{
				TextInputEXT.TextInput -= OnJoinCodeTextInput;
				TextInputEXT.StopTextInput();
			}
			if (!active)
			{
				JoinCodeText = "";
				JoinCodeError = null;
			}
		}

		void OnJoinCodeTextInput(char character)
		{
			if (char.IsDigit(character) && JoinCodeText.Length < MaxJoinCodeLength)
			{
				JoinCodeText += character;
				JoinCodeError = null;
			}
		}

		// ctrl+V, backspace, enter
		void HandleJoinCodeInput(InputState input)
		{
			if ((input.IsTextEntryKeyDown(Keys.LeftControl) || input.IsTextEntryKeyDown(Keys.RightControl)) &&
				input.IsNewTextEntryKeyPress(Keys.V))
			{
				PasteJoinCodeFromClipboard();
			}
			if (input.IsNewTextEntryKeyPress(Keys.Back) && JoinCodeText.Length > 0)
			{
				JoinCodeText = JoinCodeText.Substring(0, JoinCodeText.Length - 1);
				JoinCodeError = null;
			}
			if (input.IsNewTextEntryKeyPress(Keys.Enter))
			{
				TrySubmitJoinCode();
			}
		}

		void PasteJoinCodeFromClipboard()
		{
			if (!SDL.SDL_HasClipboardText())
			{
				return;
			}
			string clipboard = SDL.SDL_GetClipboardText() ?? "";
			StringBuilder pasted = new StringBuilder();
			foreach (char character in clipboard)
			{
				// only digits get kept, so whitespace around a pasted code is dropped
				if (char.IsDigit(character) && pasted.Length < MaxJoinCodeLength)
				{
					pasted.Append(character);
				}
			}
			JoinCodeText = pasted.ToString();
			JoinCodeError = null;
		}

		void TrySubmitJoinCode()
		{
			if (JoinCodeText.Length == 0)
			{
				// nothing typed - nothing to say about it either
				return;
			}
			ulong lobbyId;
			if (!ulong.TryParse(JoinCodeText, out lobbyId))
			{
				// won't fit in a ulong - can't be a lobby id
				JoinCodeError = JoinCodeInvalidText;
				return;
			}
			JoinCodeError = null;
			// close the box before the join attempt
			SetJoinCodeInputActive(false);
			CurrentLobbyState = LobbyState.Connecting;
			NetworkManager.JoinLobby(new CSteamID(lobbyId));
		}

		public override void HandleInput(InputState input)
		{
			PlayerIndex controllingPlayer;

			if (CurrentLobbyState == LobbyState.Active)
			{
				// A or a left click attacks, from where the local character
				// stands and the way it faces
				LobbyAvatar localAvatar = NetworkManager.LocalPlayer == null ? null : FindAvatar(NetworkManager.LocalPlayer.SteamId);
				if (localAvatar != null && (localAvatar.Character.CurrentCharacterState == Character.CharacterState.Moving
					|| localAvatar.Character.CurrentCharacterState == Character.CharacterState.Stopped)
					&& (input.IsNewButtonPress(Buttons.A, null, out controllingPlayer) || input.IsNewMouseLeftClick()))
				{
					StartAttack(localAvatar, localAvatar.Character.Position, localAvatar.Character.FacingAngle);
					SendAttack(localAvatar);
				}

				// invite friends
				if (input.IsNewButtonPress(Buttons.Y, null, out controllingPlayer) ||
					input.IsNewKeyPress(Keys.Y, null, out controllingPlayer))
				{
					NetworkManager.InviteFriends();
				}

				MoveLocalCharacter(input);
			}
			if (CurrentLobbyState == LobbyState.WaitingForInvite)
			{
				HandleJoinCodeInput(input);
			}

			// B, Back and escape leave the lobby (escape as typed while the join-code box is on)
			if (input.IsNewButtonPress(Buttons.B, null, out controllingPlayer) ||
				input.IsNewButtonPress(Buttons.Back, null, out controllingPlayer) ||
				input.IsNewKeyPress(Keys.Escape, null, out controllingPlayer) ||
				(JoinCodeInputActive && input.IsNewTextEntryKeyPress(Keys.Escape)))
			{
				Effects.AttackSound.Play();
				NetworkManager.LeaveLobby();
				LeaveToPlayModeMenu(null);
			}
		}

		// left stick of the first gamepad pushed far enough, plus the
		// filtered WASD keys
		void MoveLocalCharacter(InputState input)
		{
			LobbyAvatar avatar = NetworkManager.LocalPlayer == null ? null : FindAvatar(NetworkManager.LocalPlayer.SteamId);
			// stunned or attacking characters can't move
			if (avatar == null || (avatar.Character.CurrentCharacterState != Character.CharacterState.Moving && avatar.Character.CurrentCharacterState != Character.CharacterState.Stopped))
			{
				return;
			}

			Vector2 movement = Vector2.Zero;

			for (int index = 0; index <= 7; index++)
			{
				Vector2 stick = input.GetLeftThumbstick((PlayerIndex)index);
				if (stick.LengthSquared() > 0.3f)
				{
					stick.Y *= -1f;
					movement = stick;
					break;
				}
			}
			var curr = input.CurrentKeyboardStates[0];
			var move = MoveFilter.Filter(
				curr.IsKeyDown(Keys.W),
				curr.IsKeyDown(Keys.S),
				curr.IsKeyDown(Keys.A),
				curr.IsKeyDown(Keys.D));
			if (move.Left)  movement += new Vector2(-1, 0);
			if (move.Right) movement += new Vector2( 1, 0);
			if (move.Up)    movement += new Vector2( 0,-1);
			if (move.Down)  movement += new Vector2( 0, 1);

			if (movement != Vector2.Zero)
			{
				movement.Normalize();
				avatar.Character.VelocityFactor = 1f;
				avatar.Character.Direction = movement;
				avatar.Character.CurrentCharacterState = Character.CharacterState.Moving;
				avatar.Character.FacingAngle = (float)Math.Atan2(movement.Y, movement.X);
				return;
			}

			if (avatar.Character.CurrentCharacterState == Character.CharacterState.Moving)
			{
				avatar.Character.CurrentCharacterState = Character.CharacterState.Stopped;
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (!IsActive)
			{
				return;
			}

			// a Steam invite arrived while waiting - accept it
			if (CurrentLobbyState == LobbyState.WaitingForInvite && NetworkManager.HasPendingInvite)
			{
				NetworkManager.AcceptPendingInvite();
				CurrentLobbyState = LobbyState.Connecting;
				SetJoinCodeInputActive(false);
			}

			// time spent connecting, for the delayed connecting text in Draw
			if (CurrentLobbyState == LobbyState.Connecting)
			{
				ConnectingMilliseconds += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			}
			if (ToastMillisecondsRemaining > 0)
			{
				ToastMillisecondsRemaining -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			}

			if (CurrentLobbyState != LobbyState.Active)
			{
				return;
			}

			camera.Update(gameTime);
			Effects.ParticleManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds, false);

			ReadyStatue.Update(gameTime);
			if (Utility.Random.Next(5) == 0)
			{
				Effects.StatueBeams.Trigger(ReadyStatue.Position + new Vector2(-5, 0));
			}

			// remote characters get their replicated movement applied around
			// their update; every character is then clamped to the room
			foreach (LobbyAvatar avatar in Avatars)
			{
				bool isLocal = avatar.NetPlayer.IsLocal;
				if (!isLocal)
				{
					avatar.Movement.PreUpdate(avatar.Character);
				}
				avatar.Character.Update(gameTime);
				if (!isLocal)
				{
					avatar.Movement.PostUpdate(avatar.Character);
				}
				Vector2 avatarPosition = avatar.Character.Position;
				avatarPosition.X = MathHelper.Clamp(avatarPosition.X, -RoomHalfWidth, RoomHalfWidth);
				avatarPosition.Y = MathHelper.Clamp(avatarPosition.Y, -RoomHalfHeight, RoomHalfHeight);
				avatar.Character.Position = avatarPosition;
			}

			// attack sounds everywhere, hit resolution on the host only
			UpdateAttacks();

			// ready circle membership for the local character, measured from
			// the bottom middle of its bounding box. entering plays the bell.
			LobbyAvatar localEntry = NetworkManager.LocalPlayer == null ? null : FindAvatar(NetworkManager.LocalPlayer.SteamId);
			if (localEntry != null)
			{
				Rectangle boundingBox = localEntry.Character.BoundingBox;
				Vector2 characterBase = new Vector2(boundingBox.Center.X, boundingBox.Bottom);
				// a little extra radius once inside, so standing on the edge
				// doesn't flicker in and out
				float radius = ReadyCircleRadius + (InReadyCircle ? 10 : 0);
				bool nowInside = (characterBase - ReadyCircleCenter).LengthSquared() <= radius * radius;
				if (nowInside != InReadyCircle)
				{
					InReadyCircle = nowInside;
					NetworkManager.SetReady(nowInside);
					if (nowInside)
					{
						Effects.BellSound.Play(0.5f, 0, 0);
					}
				}
			}

			SendLocalCharacterState(gameTime);

			// 2+ players, all ready - count down, and when it hits zero the
			// host goes to game select (OnMessageReceived gets everyone
			// else).
			if (NetworkManager.Players.Count >= 2 && NetworkManager.AllPlayersReady())
			{
				if (ReadyCountdownMilliseconds < 0)
				{
					ReadyCountdownMilliseconds = ReadyCountdownDurationMilliseconds;
				}
				else
				{
					ReadyCountdownMilliseconds -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				}

				if (ReadyCountdownMilliseconds <= 0 && NetworkManager.IsHost && !SentGoToGameSelect)
				{
					SentGoToGameSelect = true;
					NetworkManager.SendToAll(NetMessageType.GoToGameSelect, null, true);
					GoToGameSelect();
				}
			}
			else
			{
				ReadyCountdownMilliseconds = -1f;
			}
		}

		// --- attacks and stuns ---

		// start an attack from a position and facing. far-off positions
		// snap the character to where the attack was made.
		void StartAttack(LobbyAvatar avatar, Vector2 position, float facing)
		{
			Character character = avatar.Character;
			if (character.CurrentCharacterState != Character.CharacterState.Moving &&
				character.CurrentCharacterState != Character.CharacterState.Stopped)
			{
				return;
			}

			if ((position - character.Position).LengthSquared() > 20 * 20)
			{
				character.Position = position;
			}

			character.FacingAngle = facing;
			character.CurrentCharacterState = Character.CharacterState.Attacking;
		}

		// tell everyone where and which way the local attack started
		void SendAttack(LobbyAvatar avatar)
		{
			using (MemoryStream avatarStream = new MemoryStream(16))
			using (BinaryWriter avatarWriter = new BinaryWriter(avatarStream))
			{
				avatarWriter.Write(avatar.Character.Position.X);
				avatarWriter.Write(avatar.Character.Position.Y);
				avatarWriter.Write(avatar.Character.FacingAngle);
				NetworkManager.SendToAll(NetMessageType.LobbyAttack, avatarStream.ToArray(), true);
			}
		}

		// each attacking character plays the attack sound once per
		// animation cycle; the host resolves its hits
		void UpdateAttacks()
		{
			foreach (LobbyAvatar avatar in Avatars)
			{
				if (avatar.Character.IsAttacking)
				{
					avatar.Character.CanAttackThisAnimationCycle = false;
					Effects.AttackSound.Play();

					// damage's the host's call
					if (NetworkManager.IsHost)
					{
						ResolveHits(avatar);
					}
				}
			}
		}

		// every other character that isn't already stunned is hit when it's
		// within 60 units and 45 degrees of the attacker's facing, or within
		// 30 units and 120 degrees
		void ResolveHits(LobbyAvatar attacker)
		{
			foreach (LobbyAvatar avatar in Avatars)
			{
				if (avatar == attacker)
				{
					continue;
				}

				Character victim = avatar.Character;
				if (victim.CurrentCharacterState == Character.CharacterState.IsStunning ||
					victim.CurrentCharacterState == Character.CharacterState.Stunned)
				{
					continue;
				}

				Vector2 center = attacker.Character.Position;
				float facing = attacker.Character.FacingAngle;
				float distanceSquare = (victim.Position - center).LengthSquared();
				float angleDifference = Math.Abs(Utility.GetAngleBetweenPositions(center, victim.Position) - facing);
				bool hit = false;
				if (distanceSquare < 60 * 60)
				{
					hit = angleDifference < MathHelper.ToRadians(45f) || angleDifference > MathHelper.ToRadians(315f);
				}
				if (!hit && distanceSquare < 30 * 30)
				{
					hit = angleDifference < MathHelper.ToRadians(120f) || angleDifference > MathHelper.ToRadians(240f);
				}

				if (hit)
				{
					// everyone applies the same stun at the victim's current
					// position and facing
					int stunMillis = Utility.Random.Next(1000, 2500);
					using (MemoryStream avatarStream = new MemoryStream(32))
					using (BinaryWriter avatarWriter = new BinaryWriter(avatarStream))
					{
						avatarWriter.Write(avatar.NetPlayer.SteamId.m_SteamID);
						avatarWriter.Write(victim.Position.X);
						avatarWriter.Write(victim.Position.Y);
						avatarWriter.Write(victim.FacingAngle);
						avatarWriter.Write(stunMillis);
						NetworkManager.SendToAll(NetMessageType.LobbyStun, avatarStream.ToArray(), true);
					}
					ApplyStun(avatar, victim.Position, victim.FacingAngle, stunMillis);
				}
			}
		}

		// put a character in the stunning state at the given position.
		// stunned characters can't be hit again until they're back up
		// (see the guard at the top of ResolveHits).
		void ApplyStun(LobbyAvatar victim, Vector2 position, float facing, int durationMilliseconds)
		{
			Character character = victim.Character;
			if (character.CurrentCharacterState == Character.CharacterState.IsStunning ||
				character.CurrentCharacterState == Character.CharacterState.Stunned)
			{
				return;
			}

			character.Position = position;
			character.FacingAngle = facing;
			character.StunDurationOverrideMilliseconds = durationMilliseconds;

			character.CanAttackThisAnimationCycle = true;

			character.CurrentCharacterState = Character.CharacterState.IsStunning;
			Effects.StunSound.Play();
		}

		// broadcast the local character's movement whenever the sender has
		// an update ready
		void SendLocalCharacterState(GameTime gameTime)
		{
			LobbyAvatar avatar = NetworkManager.LocalPlayer == null ? null : FindAvatar(NetworkManager.LocalPlayer.SteamId);

			// nobody to send to with fewer than 2 players
			if (avatar == null || NetworkManager.Players.Count < 2)
			{
				return;
			}

			bool force;
			byte[] update = MovementSender.BuildUpdate(gameTime, avatar.Character, out force);
			if (update != null)
			{
				NetworkManager.SendToAll(NetMessageType.LobbyCharacterState, update, force);
			}
		}

		// --- screen handoffs ---

		void GoToGameSelect()
		{
			NetworkManager.SetReady(false);
			LoadingScreen.Load(ScreenManager, false, null, new MainMenuBackgroundScreen(), new OnlineGameSelectScreen());
		}

		// a reason rides over the menu when one was behind it (kicked, the
		// lobby went away); none, for Back
		void LeaveToPlayModeMenu(string message)
		{
			LoadingScreen.Load(ScreenManager, false, null, new MainMenuBackgroundScreen(), new PlayModeMenuScreen(message));
		}

		// --- drawing ---

		public override void Draw(GameTime gameTime)
		{
			ScreenManager.GraphicsDevice.Clear(Color.Black);
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			Color transColor = Color.White * TransitionAlpha;

			// just the background for the first moments of connecting, so a
			// quick connect doesn't flash the connecting text
			if (CurrentLobbyState == LobbyState.Connecting && ConnectingMilliseconds < ConnectingTextDelayMilliseconds) {
				spriteBatch.Begin();
				spriteBatch.Draw(LevelBackground, Vector2.Zero, transColor);
				spriteBatch.End();
				return;
			}

			if (CurrentLobbyState != LobbyState.Active)
			{
				string message = ConnectingText;
				if (CurrentLobbyState == LobbyState.WaitingForInvite)
					message = WaitingForInviteText;
				if (CurrentLobbyState == LobbyState.Failed)
					message = ErrorText ?? "Connection failed.";

				spriteBatch.Begin();
				Vector2 messageSize = font.MeasureString(message);
				spriteBatch.DrawString(font, message, new Vector2(640 - messageSize.X / 2f, 330 - messageSize.Y / 2f), transColor);
				if (CurrentLobbyState == LobbyState.WaitingForInvite)
				{
					DrawJoinCodeEntry(spriteBatch, transColor, gameTime.TotalGameTime.TotalSeconds);
				}
				PromptBar.DrawGlyph(spriteBatch, BButton, new Vector2(PromptBar.Left, 620), transColor);
				PromptBar.DrawLabel(spriteBatch, font, LeaveText, new Vector2(PromptBar.Left + 75, 630), transColor);
				spriteBatch.End();
				return;
			}

			spriteBatch.Begin();
			spriteBatch.Draw(LevelBackground, Vector2.Zero, transColor);

			// the ready circle, translucent green - pulses while any player's ready
			bool anyReady = false;
			foreach (NetworkPlayer player in NetworkManager.Players)
			{
				if (player.IsReady)
				{
					anyReady = true;
				}
			}
			float pulseSine = anyReady ? ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1) / 2f : 0f;
			float circleScale = 0.3f * (1f + pulseSine * 0.04f);
			Vector2 circlePosition = new Vector2(640, 360) + ReadyCircleCenter;
			spriteBatch.Draw(
				ReadyCircleTexture,
				circlePosition,
				null,
				new Color(0, 255, 0, 128) * TransitionAlpha,
				0,
				new Vector2(ReadyCircleTexture.Width / 2, ReadyCircleTexture.Height / 2),
				circleScale,
				SpriteEffects.None,
				0);
			spriteBatch.End();

			// the world, camera-wrapped
			spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, Camera2D.View);

			// the statue and every character, sorted back to front - stunned
			// characters are drawn first, underneath everyone else
			DrawList.Clear();
			DrawList.Add(ReadyStatue);
			foreach (LobbyAvatar avatar in Avatars)
			{
				DrawList.Add(avatar.Character);
			}
			DrawList.Sort(Character.SortEntitiesBySortPosition);

			foreach (Character character in DrawList)
			{
				if (character.CurrentCharacterState == Character.CharacterState.Stunned)
				{
					character.Tint = transColor;
					character.Draw(gameTime, spriteBatch);
				}
			}
			foreach (Character character in DrawList)
			{
				if (character.CurrentCharacterState != Character.CharacterState.Stunned)
				{
					character.Tint = transColor;
					character.Draw(gameTime, spriteBatch);
				}
			}
			spriteBatch.End();

			// name plates in slot colours, linear-filtered
			spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null, null, Camera2D.View);
			for (int slot = 0; slot < Avatars.Count; slot++)
			{
				LobbyAvatar avatar = Avatars[slot];
				Color slotColor = SlotColors[Math.Min(slot, SlotColors.Length - 1)];
				string label = avatar.NetPlayer.Name;
				if (avatar.NetPlayer.IsHost)
				{
					label += " " + HostTagText;
				}
				Vector2 labelSize = font.MeasureString(label) * 0.5f;
				Vector2 labelPosition = avatar.Character.Position +new Vector2(-labelSize.X / 2f, -60f);
				spriteBatch.DrawString(font, label, labelPosition + new Vector2(1, 1), Color.Black * TransitionAlpha, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
				spriteBatch.DrawString(font, label, labelPosition, slotColor * TransitionAlpha, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
			}
			spriteBatch.End();

			Effects.ParticleManager.Draw(Camera2D.View);

			// prompt bar: leave, invite, and the countdown while everyone's ready
			spriteBatch.Begin();

			PromptBar.DrawGlyph(spriteBatch, BButton, new Vector2(PromptBar.Left, 620), transColor);
			PromptBar.DrawLabel(spriteBatch, font, LeaveText, new Vector2(PromptBar.Left + 75, 630), transColor);

			float inviteSlotCentre = PromptBar.Center(font, InviteText);
			PromptBar.DrawGlyph(spriteBatch, YButton, new Vector2(inviteSlotCentre, 620), transColor);
			PromptBar.DrawLabel(spriteBatch, font, InviteText, new Vector2(inviteSlotCentre + 75, 630), transColor);

			// the countdown, bottom-right corner, pulsing
			if (ReadyCountdownMilliseconds > 0)
			{
				float pulse = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8) + 1;
				float scale = 1f + pulse * 0.08f;
				int countdownSeconds = (int)Math.Ceiling(ReadyCountdownMilliseconds / 1000f);
				string countdownText = StartingInText + countdownSeconds + "...";
				Vector2 countdownSize = font.MeasureString(countdownText);
				Vector2 countdownPosition = new Vector2(ScreenManager.PictureWidth - 50 - countdownSize.X / 2f, 645);
				spriteBatch.DrawString(font, countdownText, countdownPosition + new Vector2(2, 2), Color.Black * TransitionAlpha, 0f, countdownSize / 2f, scale, SpriteEffects.None, 0);
				spriteBatch.DrawString(font, countdownText, countdownPosition, Color.Yellow * TransitionAlpha, 0f, countdownSize / 2f, scale, SpriteEffects.None, 0);
			}

			if (!string.IsNullOrEmpty(StatusMessage))
			{
				Vector2 size = font.MeasureString(StatusMessage);
				spriteBatch.DrawString(font, StatusMessage, new Vector2(640 - size.X / 2f, 130), Color.LightBlue * TransitionAlpha);
			}

			DrawToast(spriteBatch);

			spriteBatch.End();
		}

		// the little box in the upper middle, fading out over its last
		// half second. drawn last of the 2D layers so nothing covers it.
		void DrawToast(SpriteBatch sb)
		{
			if (ToastMillisecondsRemaining <= 0 || string.IsNullOrEmpty(ToastMessage))
			{
				return;
			}

			float alpha = ToastMillisecondsRemaining < ToastFadeMilliseconds ? ToastMillisecondsRemaining / ToastFadeMilliseconds : 1f;
			Vector2 textSize = font.MeasureString(ToastMessage);
			Rectangle box = new Rectangle((int)(640 - textSize.X / 2f - 16), 40, (int)textSize.X + 32, (int)textSize.Y + 16);

			sb.Draw(BlankTexture, box, new Color(0, 0, 0, 180) * alpha * TransitionAlpha);
			sb.DrawString(font, ToastMessage, new Vector2(640 - textSize.X / 2f, 48), Color.LightGreen * alpha * TransitionAlpha);
		}

		// the prompt, the entry box with the typed code and a blinking
		// cursor, and any error underneath
		void DrawJoinCodeEntry(SpriteBatch sb, Color transColor, double totalSeconds)
		{
			Vector2 promptSize = font.MeasureString(JoinCodePromptText);
			sb.DrawString(font, JoinCodePromptText, new Vector2(640 - promptSize.X / 2f, 420), transColor);

			Rectangle box = new Rectangle(420, 475, 440, 44);
			sb.Draw(BlankTexture, box, new Color(0, 0, 0, 160) * TransitionAlpha);
			DrawBoxOutline(sb, box, Color.White * (0.6f * TransitionAlpha));

			// blink once a second, only while the box is active
			bool cursorVisible = JoinCodeInputActive && (int)(totalSeconds * 2) % 2 == 0;
			string entryText = JoinCodeText + (cursorVisible ? "_" : "");
			Vector2 entrySize = font.MeasureString(entryText) * 0.8f;
			sb.DrawString(font, entryText, new Vector2(box.X + 12, box.Y + 22 - entrySize.Y / 2f), Color.White * TransitionAlpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);

			if (!string.IsNullOrEmpty(JoinCodeError))
			{
				Vector2 errorSize = font.MeasureString(JoinCodeError);
				sb.DrawString(font, JoinCodeError, new Vector2(640 - errorSize.X / 2f, 527), Color.OrangeRed * TransitionAlpha);
			}
		}

		// a 2-pixel outline around the box, drawn as four strips
		void DrawBoxOutline(SpriteBatch sb, Rectangle box, Color color)
		{
			sb.Draw(BlankTexture, new Rectangle(box.X, box.Y, box.Width, 2), color);
			sb.Draw(BlankTexture, new Rectangle(box.X, box.Bottom - 2, box.Width, 2), color);
			sb.Draw(BlankTexture, new Rectangle(box.X, box.Y, 2, box.Height), color);
			sb.Draw(BlankTexture, new Rectangle(box.Right - 2, box.Y, 2, box.Height), color);
		}
	}
}
