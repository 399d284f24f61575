/*
 * Runs a ninja party round with five lit statues. InitializeGame spawns NPC ninjas, the statues at
 * fixed screen points, and player ninjas placed clear of the statues. HandleInput turns A into an
 * attack and Y into a smoke bomb. While the statues option is on, Update scores a point each time
 * a player touches a statue other than the last one touched. OnHit stuns NPCs and kills players.
 * IsGameOver ends the round when the countdown runs out, or when at most one player is alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Krypton;
using Krypton.Lights;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;

namespace PlainSight;

internal class NinjaParty2GameplayScreen : GamePlayScreen
{
	/// <summary>
	/// Five statues at indices 0 to 4; the same objects are also added to EnemiesAndPlayers.
	/// </summary>
	protected List<Statue> StatueList;

	/// <summary>
	/// Changed by a touch only when it leaves the player strictly ahead of every other player, so a
	/// tie keeps the previous leader. IsGameOver may reset it.
	/// </summary>
	protected Player CurrentLeader;

	/// <summary>
	/// Null until a player's first touch. Touching the same statue again scores nothing.
	/// </summary>
	protected Dictionary<Player, Statue> LastStatueTouched;

	protected readonly LiveScoreboard Scoreboard = new LiveScoreboard();

	private bool StatuesEnabled = true;

	public NinjaParty2GameplayScreen(List<Player> ActivePlayers)
		: base(ActivePlayers)
	{
		CurrentGameMode = GameMode.NinjaParty2;
		StatueList = new List<Statue>();
	}

	public override void LoadContent()
	{
		base.LoadContent();
		LevelBackground = Globals.ContentManager.Load<Texture2D>("images\\floor");
		InstructionScreen = InstructionScreens.Plate(GameMode.NinjaParty2);
		// Both particle effects are loaded, initialised and added to the shared ParticleManager on
		// every LoadContent.
		Effects.BellSound = Globals.ContentManager.Load<SoundEffect>("sounds\\bell");
		Effects.SmokeBomb = Globals.ContentManager.Load<ParticleEffect>("particles\\smokebomb");
		Effects.SmokeBomb.Initialise();
		Effects.SmokeBomb.LoadContent(Globals.ContentManager);
		Effects.ParticleManager.Add(Effects.SmokeBomb);
		Effects.StatueBeams = Globals.ContentManager.Load<ParticleEffect>("particles\\statuebeams");
		Effects.StatueBeams.Initialise();
		Effects.StatueBeams.LoadContent(Globals.ContentManager);
		Effects.ParticleManager.Add(Effects.StatueBeams);
	}

	protected override void DrawInstructions()
	{
		NinjaPartyGameplayScreen.DrawNinjaPartyInstructions(ScreenManager.SpriteBatch, allStatues: false);
	}

	protected override void InitializeGame()
	{
		base.InitializeGame();
		StatueList.Clear();
		StatuesEnabled = true;
		LastStatueTouched = new Dictionary<Player, Statue>();
		// IsGameOver ends the round once this countdown drops below zero.
		CountdownTimer = 90000;
		CurrentLeader = null;
		for (int i = 0; i < Globals.OptionNinjaPartyNPCCount; i++)
		{
			Character character = new Ninja();
			character.Brain = new AI();
			character.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
			character.IsNPC = true;
			EnemiesAndPlayers.Add(character);
		}
		// Places the five statues at screen points (256,180), (1024,180), (640,360), (256,540) and
		// (1024,540), converted to world space. Each statue gets a white, full-circle point light
		// with range 350 and intensity 0.7.
		for (int j = 0; j < 5; j++)
		{
			Light2D light2D = new Light2D();
			Texture2D texture = LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);
			light2D.Range = 350f;
			light2D.Texture = texture;
			light2D.Position = Vector2.Zero;
			light2D.Color = Color.White;
			light2D.Intensity = 0.7f;
			light2D.Angle = 0f;
			light2D.Fov = (float)Math.PI * 2f;
			if (j == 0)
			{
				light2D.Position = camera.ConvertScreenToWorld(new Vector2(256f, 180f));
			}
			if (j == 1)
			{
				light2D.Position = camera.ConvertScreenToWorld(new Vector2(1024f, 180f));
			}
			if (j == 2)
			{
				light2D.Position = camera.ConvertScreenToWorld(new Vector2(640f, 360f));
			}
			if (j == 3)
			{
				light2D.Position = camera.ConvertScreenToWorld(new Vector2(256f, 540f));
			}
			if (j == 4)
			{
				light2D.Position = camera.ConvertScreenToWorld(new Vector2(1024f, 540f));
			}
			Statue item = new Statue
			{
				Position = light2D.Position
			};
			StatueList.Add(item);
			EnemiesAndPlayers.Add(item);
			Globals.KryptonLightEngine.Lights.Add(light2D);
			LevelLights.Add(light2D);
		}
		foreach (Player player in PlayerList)
		{
			player.PlayerCharacter = new Ninja();
			player.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
			player.PlayerCharacter.Score = 0;
			LastStatueTouched[player] = null;
			bool overlapsStatue = true;
			// Rerolls the position until the player's bounding box clears all five statues. The
			// first statue hit sets the flag and ends the scan.
			while (overlapsStatue)
			{
				player.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
				if (!Globals.OptionNinjaPartyStatues)
				{
					overlapsStatue = false;
				}
				foreach (Statue statue in StatueList)
				{
					if (player.PlayerCharacter.BoundingBox.Intersects(statue.BoundingBox))
					{
						overlapsStatue = true;
						break;
					}
					overlapsStatue = false;
				}
			}
			player.PlayerCharacter.FacingAngle = (float)Math.PI / 2f;
			player.PlayerCharacter.IsNPC = false;
			EnemiesAndPlayers.Add(player.PlayerCharacter);
		}
	}

	public override void HandleInput(InputState input)
	{
		if (CurrentGamePlayState == GamePlayState.Playing)
		{
			foreach (Player player in PlayerList)
			{
				// Only moving or stopped characters can start an attack or a throw, and only while
				// playing.
				if (player.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving || player.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped)
				{
					if (input.IsNewButtonPress(Buttons.A, player.PlayerIndex, out ActingPlayer))
					{
						player.PlayerCharacter.CurrentCharacterState = Character.CharacterState.Attacking;
					}
					if (input.IsNewButtonPress(Buttons.Y, player.PlayerIndex, out ActingPlayer))
					{
						// The cast relies on InitializeGame having made every player character a
						// Ninja.
						Ninja ninja = (Ninja)player.PlayerCharacter;
						if (ninja.CanThrowSmoke)
						{
							ninja.SmokeBombs--;
							player.PlayerCharacter.CurrentCharacterState = Character.CharacterState.ThrowingSmokeBomb;
						}
					}
				}
			}
		}
		// The base handling runs after these state changes.
		base.HandleInput(input);
	}

	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		if (CurrentGamePlayState == GamePlayState.Playing && Globals.OptionNinjaPartyStatues)
		{
			// Each frame, one statue picked at random emits beams, nudged 5 to the left.
			Effects.StatueBeams.Trigger(StatueList[Utility.Random.Next(5)].Position + new Vector2(-5f, 0f));
			foreach (Player player in PlayerList)
			{
				if (!CanDetectStatueTouches(player))
				{
					continue;
				}
				for (int i = 0; i < 5; i++)
				{
					// Measures from a point 10 below the statue. A squared distance under 625
					// means within 25, so a player 20 away (400) touches it.
					Vector2 offset = StatueList[i].Position + new Vector2(0f, 10f) - player.PlayerCharacter.Position;
					if (offset.LengthSquared() < 625f)
					{
						TouchStatue(player, i);
					}
				}
			}
		}
	}

	protected virtual bool CanDetectStatueTouches(Player p)
	{
		return true;
	}

	protected virtual void TouchStatue(Player p, int statueIndex)
	{
		// Only a statue different from the last one touched scores. Touching A, B, A scores 3,
		// while A, A scores 1.
		if (LastStatueTouched[p] == null || LastStatueTouched[p] != StatueList[statueIndex])
		{
			LastStatueTouched[p] = StatueList[statueIndex];
			p.PlayerCharacter.Score++;
			// Leader only if no other player has an equal or higher score.
			if (!PlayerList.Any((Player a) => a != p && !(a.PlayerCharacter.Score < p.PlayerCharacter.Score)))
			{
				CurrentLeader = p;
			}
			// The rumble started here is switched off 400 ms later by a timer carrying the
			// player's PlayerIndex.
			GamePad.SetVibration(p.PlayerIndex, 0.2f, 0.2f);
			Effects.BellSound.Play(0.5f, 0f, 0f);
			Timer timer = new Timer();
			timer.MillisecondsUntilExpire = 400f;
			timer.Payload = p.PlayerIndex;
			timer.OnTimerExpired += TurnOffVibration;
			timer.Start();
		}
	}

	private void TurnOffVibration(Timer t)
	{
		GamePad.SetVibration((PlayerIndex)t.Payload, 0f, 0f);
	}

	protected override void OnHit(Character Attacker, Character Victim)
	{
		// NPCs are stunned, never killed. Players die only if they still have hit points, so a
		// dead player does not replay the sounds.
		if (Victim.IsNPC)
		{
			Effects.StunSound.Play();
			Victim.CurrentCharacterState = Character.CharacterState.IsStunning;
		}
		else if (Victim.HitPoints > 0)
		{
			Effects.StunSound.Play();
			Effects.KillSound.Play();
			Victim.HitPoints -= 1000000;
		}
	}

	public override void Draw(GameTime gameTime)
	{
		base.Draw(gameTime);
		ScreenManager.SpriteBatch.Begin();
		if (CurrentGamePlayState == GamePlayState.Playing && Globals.OptionNinjaPartyStatues)
		{
			// The scoreboard shows only during play with statues on, inside its own Begin/End.
			Scoreboard.Draw(ScreenManager.SpriteBatch, font, PlayerList, gameTime);
		}
		ScreenManager.SpriteBatch.End();
	}

	protected override bool IsGameOver()
	{
		// Checked before the survivor rule: when time runs out, the current leader gains a win,
		// and nobody does if there is no leader.
		if (CountdownTimer < 0)
		{
			if (CurrentLeader != null)
			{
				CurrentLeader.NinjaPartyWins++;
			}
			return true;
		}
		// With one survivor, that player wins and becomes CurrentLeader. With none alive,
		// CurrentLeader stays null and DrawScore shows "Everyone loses!".
		if (PlayerList.Count((Player p) => p.PlayerCharacter.Alive) <= 1)
		{
			CurrentLeader = null;
			foreach (Player player in PlayerList)
			{
				if (player.PlayerCharacter.Alive)
				{
					player.NinjaPartyWins++;
					CurrentLeader = player;
				}
			}
			return true;
		}
		return false;
	}

	protected override void DrawScore(GameTime gameTime)
	{
		base.DrawScore(gameTime);
		ScreenManager.SpriteBatch.Begin();
		// Stays true unless CurrentLeader matches a player in the list.
		bool noWinner = true;
		for (int i = 0; i < PlayerList.Count; i++)
		{
			Player player = PlayerList[i];
			string text = player.PlayerName + " wins!";
			if (Globals.Language == "schinese")
			{
				text = player.PlayerName + " 获胜！";
			}
			if (player == CurrentLeader)
			{
				ScreenManager.SpriteBatch.DrawString(font, text, GamePlayScreen.WinnerBannerPosition(camera, font, text, CharacterScorePositions, player.Slot, 1), player.PlayerColor);
				noWinner = false;
			}
			text = player.PlayerName + " wins: " + player.NinjaPartyWins;
			if (Globals.Language == "schinese")
			{
				text = player.PlayerName + " 胜场 ： " + player.NinjaPartyWins;
			}
			// Every player's win tally is listed in PlayerList order, whether or not they won.
			ScreenManager.SpriteBatch.DrawString(font, text, GamePlayScreen.WinCountLinePosition(camera, font, text, i, PlayerList.Count), Color.LightBlue);
		}
		if (noWinner)
		{
			string text = "Everyone loses!";
			if (Globals.Language == "schinese")
			{
				text = "大家都输了！";
			}
			ScreenManager.SpriteBatch.DrawString(font, text, camera.ScreenCenter + new Vector2((0f - font.MeasureString(text).X) / 2f, -100f), Color.Yellow);
		}
		ScreenManager.SpriteBatch.End();
	}
}
