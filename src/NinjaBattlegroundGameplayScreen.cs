/*
 * Runs a last-ninja-standing round in which a circle around a fixed centre alternately shrinks and
 * pauses, and drains hit points from anyone outside it. InitializeGame spawns NPC ninjas, five
 * lights and one ninja per player. It then wires two timers that hand off to each other: the
 * stopped timer's expiry starts the moving phase, and the moving timer's expiry starts the stopped
 * phase. Update shrinks the radius while moving and darkens lights outside the live area.
 * IsGameOver ends the round once at most one player is alive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PlainSight
{
	// -----------------------------------------------------------------------
	// NINJA BATTLEGROUND
	//
	// A circle closes in around the arena. Survivors earn round points; stay
	// inside the shrinking circle to score.
	// -----------------------------------------------------------------------
	class NinjaBattlegroundGameplayScreen : GamePlayScreen
	{
		/// <summary>
		/// The kill test compares distance with radius / 2, so a radius of 1700 leaves a live area
		/// about 850 units from the centre.
		/// </summary>
		internal const float STARTINGRADIUS = 1700.0f;
		/// <summary>
		/// The radius shrinks by elapsed milliseconds / 20, which is 50 units per second; a
		/// 4-second move takes 200 off it.
		/// </summary>
		internal const float CIRCLESPEED = 20.0f;
		/// <summary>
		/// Phase lengths are in seconds and are multiplied by 1000 for the timers; the LATE pair
		/// replaces them once the radius falls below 750.
		/// </summary>
		internal const int CIRCLEMOVINGTIME = 4;
		internal const int CIRCLESTOPPEDTIME = 10;
		/// <summary>
		/// Draw scales the circle texture by radius / SPRITEIMAGESIZE.
		/// </summary>
		internal const int SPRITEIMAGESIZE = 1050;
		/// <summary>
		/// Compared against Utility.RandomInt(0, 100) at spawn to choose between
		/// NinjaBattlegroundsAI and plain AI.
		/// </summary>
		internal const int PercentSmartBrain = 50;
		internal const int CIRCLESTOPPEDTIMELATE = 13;
		internal const int CIRCLEMOVINGTIMELATE = 2;

		private Texture2D circle;

		private float radius;
		private Vector2 circleTarget;
		private bool CircleMoving;
		
		private Timer circleTimerMoving;
		private Timer circleTimerStopped;

		/// <summary>
		/// Screen positions of the three instruction captions, which all start at CaptionTopY and
		/// step down by CaptionSpacing per line.
		/// </summary>
		private const float FindColumnX = 273f;
		private const float KillColumnX = 637f;
		private const float CircleColumnX = 957f;
		private const float CaptionSpacing = 57f;
		private const float CaptionTopY = 460f;

		public NinjaBattlegroundGameplayScreen(List<Player> ActivePlayers)
			: base(ActivePlayers)
		{
			CurrentGameMode = GameMode.NinjaBattleground;
		}

		public override void LoadContent()
		{
			base.LoadContent();

			LevelBackground = Globals.ContentManager.Load<Texture2D>("images\\floor");
			InstructionScreen = InstructionScreens.Plate(GameMode.NinjaBattleground);

			Effects.BellSound = Globals.ContentManager.Load<SoundEffect>("sounds\\bell");

			circle = Globals.ContentManager.Load<Texture2D>("images\\circle2");

			Effects.SmokeBomb = Globals.ContentManager.Load<ProjectMercury.ParticleEffect>("particles\\smokebomb");
			Effects.SmokeBomb.Initialise();
			Effects.SmokeBomb.LoadContent(Globals.ContentManager);
			Effects.ParticleManager.Add(Effects.SmokeBomb);
		}

		// Instruction overview.
		protected override void DrawInstructions()
		{
			DrawNinjaBattlegroundInstructions(ScreenManager.SpriteBatch);
		}

		internal static void DrawNinjaBattlegroundInstructions(SpriteBatch sb)
		{
			SpriteFont f = Globals.InstructionFont;

			string[] find = { "Find yourself" };
			string[] kill = { "Kill other", "players" };
			string[] stay = { "Stay inside", "the circle" };

			// Each Chinese caption fits on one line, so it replaces the two-line English array.
			if (Globals.Language == "schinese")
			{
				find = new[] { "找到自己" };
				kill = new[] { "击杀其他玩家" };
				stay = new[] { "待在圈内" };
			}

			// The kill caption shows the left mouse button when keyboard glyphs are in use, and
			// otherwise the gamepad A button.
			Texture2D glyph = ButtonGlyphs.UsingKeyboard
				? ButtonGlyphs.MouseLeft : ButtonGlyphs.Get(Buttons.A);

			InstructionLayout.DrawLinesFromTop(sb, f, find,
				FindColumnX, CaptionTopY,
				CaptionSpacing, Color.Lime);
			InstructionLayout.DrawLinesFromTopWithGlyph(sb, f, kill, glyph,
				KillColumnX, CaptionTopY,
				CaptionSpacing, Color.Lime);
			InstructionLayout.DrawLinesFromTop(sb, f, stay,
				CircleColumnX, CaptionTopY,
				CaptionSpacing, Color.Lime);
		}

		protected override void InitializeGame()
		{
			base.InitializeGame();

			// The countdown starts at int.MaxValue, so the round is decided by survivors rather
			// than by the clock, and DrawClock is left empty.
			CountdownTimer = int.MaxValue;

			// The centre is drawn once per round within ±150 by ±100 of the origin and never
			// moves; only the radius changes.
			circleTarget = Utility.GetRandomLocation(-150, -100, 150, 100);
			radius = STARTINGRADIUS;

			// Create ninja NPCs
			for (int i = 0; i < Globals.OptionNinjaPartyNPCCount; i++)
			{
				Character c = new Ninja();
				c.Position = Utility.GetRandomLocation(-600, -320, 600, 320);

				// Smart NPCs get the centre and the starting radius here; Update keeps their
				// radius current afterwards.
				if (Utility.RandomInt(0, 100) < PercentSmartBrain)
				{
					c.Brain = new NinjaBattlegroundsAI();
					((NinjaBattlegroundsAI)(c.Brain)).CircleCenter = circleTarget;
					((NinjaBattlegroundsAI)(c.Brain)).Radius = (int)radius;
				}
				else
					c.Brain = new AI();

				c.IsNPC = true;

				EnemiesAndPlayers.Add(c);
			}

			// Create five statues for lighting
			for (int i = 0; i < 5; i++)
			{
				Krypton.Lights.Light2D light = new Krypton.Lights.Light2D();
				Texture2D lightMask = Krypton.LightTextureBuilder.CreatePointLight(Globals.GraphicsDevice, 250);

				light.Range = 350;
				light.Texture = lightMask;
				light.Position = Vector2.Zero;
				light.Color = Color.White;
				light.Intensity = 0.7f;
				light.Angle = 0;
				light.Fov = MathHelper.TwoPi;

				// The light indices map to four fixed screen points near the corners and to the
				// centre point (640, 360), each converted to world coordinates.
				if (i == 0)
					light.Position = camera.ConvertScreenToWorld(new Vector2(256, 180));
				if (i == 1)
					light.Position = camera.ConvertScreenToWorld(new Vector2(1024, 180));
				if (i == 2)
					light.Position = camera.ConvertScreenToWorld(new Vector2(640, 360));
				if (i == 3)
					light.Position = camera.ConvertScreenToWorld(new Vector2(256, 540));
				if (i == 4)
					light.Position = camera.ConvertScreenToWorld(new Vector2(1024, 540));

				Statue s = new Statue();
				s.Position = light.Position;

				// Each light also goes into LevelLights, which Update walks to switch lights off
				// as the circle closes.
				Globals.KryptonLightEngine.Lights.Add(light);
				LevelLights.Add(light);
			}

			// Create players
			foreach (Player p in PlayerList)
			{
				p.PlayerCharacter = new Ninja();
				p.PlayerCharacter.Position = Utility.GetRandomLocation(-500, -320, 500, 320);
				p.PlayerCharacter.FacingAngle = MathHelper.PiOver2;

				p.PlayerCharacter.IsNPC = false;

				EnemiesAndPlayers.Add(p.PlayerCharacter);
			}

			circleTimerMoving = new Timer();
			circleTimerMoving.OnTimerExpired += new OnTimerExpiredHandler(StopMovingCircle);
			circleTimerMoving.MillisecondsUntilExpire = CIRCLEMOVINGTIME * 1000;

			circleTimerStopped = new Timer();
			circleTimerStopped.OnTimerExpired += new OnTimerExpiredHandler(SetMovingCircle);
			circleTimerStopped.MillisecondsUntilExpire = CIRCLESTOPPEDTIME * 1000;

			CircleMoving = false;

			// Both timers are stopped and reset, and only the stopped timer is started, so each
			// round opens with a 10-second pause before the first shrink.
			circleTimerMoving.Stop();
			circleTimerMoving.Reset();

			circleTimerStopped.Stop();
			circleTimerStopped.Reset();

			circleTimerStopped.Start();
		}

		public override void HandleInput(InputState input)
		{
			if (CurrentGamePlayState == GamePlayScreen.GamePlayState.Playing)
			{
				foreach (Player p in PlayerList)
				{
					if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving ||
						p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Stopped)
					{
						// A new A press starts an attack only from Moving or Stopped, so it cannot
						// interrupt any other state.
						if (input.IsNewButtonPress(Buttons.A, p.PlayerIndex, out ActingPlayer))
						{
							p.PlayerCharacter.CurrentCharacterState = Character.CharacterState.Attacking;
						}
					}
				}
			}

			base.HandleInput(input);
		}

		/// <summary>
		/// For example, with three players and two of them dead, the survivor gets Score 1 and one
		/// more NinjaPartyWins; if every player dies on the same frame, all scores are 0 and nobody
		/// gains a win.
		/// </summary>
		protected override bool IsGameOver()
		{
			// Countdown at game end
			if (CountdownTimer < 0)
			{
				foreach (Player p in PlayerList)
				{
					p.PlayerCharacter.Score = 0;
				}

				return true;
			}

			if (PlayerList.Count(p => p.PlayerCharacter.Alive) <= 1)
			{
				foreach (Player p in PlayerList)
				{
					if (p.PlayerCharacter.Alive)
					{
						p.PlayerCharacter.Score = 1;
						++p.NinjaPartyWins;
					}
					else
						p.PlayerCharacter.Score = 0;
				}

				return true;
			}

			return false;
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (IsActive && CurrentGamePlayState == GamePlayScreen.GamePlayState.Playing)
			{
				if (CircleMoving)
				{
					radius -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / CIRCLESPEED;

					foreach (Krypton.Lights.Light2D l in LevelLights)
					{
						// A light goes dark once its distance from the centre plus 15 exceeds half
						// the radius; nothing here turns it back on.
						if ((l.Position - circleTarget).Length() + 15f > radius / 2)
							l.IsOn = false;
					}
				}

				foreach (Character c in EnemiesAndPlayers)
				{
					// Smart NPCs are given 90% of the current radius each frame, which is smaller
					// than the radius used for kills.
					if (c.Brain != null && c.Brain is NinjaBattlegroundsAI)
						((NinjaBattlegroundsAI)(c.Brain)).Radius = (int)(radius * 0.9f);

					// This runs during both phases. At radius 1000, anything more than 485 units
					// from the centre loses 10000 hit points every frame, but the sound plays only
					// while its HitPoints are still positive.
					if ((c.Position - circleTarget).Length() + 15f > radius / 2)
					{
						if (c.HitPoints > 0)
						{
							if (c.IsNPC)
								Effects.StunSound.Play();
							else
								Effects.KillSound.Play();
						}

						c.HitPoints -= 10000;
					}
				}
			}
		}

		/// <summary>
		/// The timer's Payload must hold a PlayerIndex for this cast to succeed.
		/// </summary>
		private void TurnOffVibration(Timer t)
		{
			GamePad.SetVibration((PlayerIndex)t.Payload, 0.0f, 0.0f);
		}

		private void SetMovingCircle(Timer t)
		{
			CircleMoving = true;

			// Below 750, which is 375 units of live distance, both durations switch to 2 seconds
			// moving and 13 seconds stopped. The same check sits in both handlers, so the switch
			// happens at whichever phase change first sees the small radius.
			if (radius < 750)
			{
				circleTimerMoving.MillisecondsUntilExpire = CIRCLEMOVINGTIMELATE * 1000;
				circleTimerStopped.MillisecondsUntilExpire = CIRCLESTOPPEDTIMELATE * 1000;
			}

			circleTimerMoving.Reset();
			circleTimerMoving.Start();
		}

		private void StopMovingCircle(Timer t)
		{
			CircleMoving = false;

			if (radius < 750)
			{
				circleTimerMoving.MillisecondsUntilExpire = CIRCLEMOVINGTIMELATE * 1000;
				circleTimerStopped.MillisecondsUntilExpire = CIRCLESTOPPEDTIMELATE * 1000;
			}

			circleTimerStopped.Reset();
			circleTimerStopped.Start();
		}
		
		/// <summary>
		/// NPC victims are only stunned. A player victim with hit points left loses them all, and
		/// the attacker scores one point; the HitPoints &gt; 0 guard stops hits on a dead player
		/// from scoring again.
		/// </summary>
		protected override void OnHit(Character Attacker, Character Victim)
		{
			if (Victim.IsNPC)
			{
				Effects.StunSound.Play();
				Victim.CurrentCharacterState = Character.CharacterState.IsStunning;
			}
			else
			{
				if (Victim.HitPoints > 0)
				{
					Effects.StunSound.Play();
					Effects.KillSound.Play();
					++Attacker.Score;

					Victim.HitPoints -= 1000000;
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			if (CurrentGamePlayState == GamePlayScreen.GamePlayState.Playing)
			{
				// The circle is drawn with Camera2D.View so that it lines up in world space with
				// the kill test around circleTarget.
				ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, Camera2D.View);

				// The origin is the texture's centre, and the colour is half-transparent blue.
				ScreenManager.SpriteBatch.Draw(circle, circleTarget, null, new Color(0, 0, 255, 128), 0,
					new Vector2(circle.Width / 2, circle.Height / 2),
					radius / SPRITEIMAGESIZE, SpriteEffects.None, 0);

				ScreenManager.SpriteBatch.End();
			}
		}

		/// <summary>
		/// Left empty so that no clock is drawn in this mode.
		/// </summary>
		protected override void DrawClock()
		{
		}

		protected override void DrawScore(GameTime gameTime)
		{
			base.DrawScore(gameTime);

			// Scores are drawn on top of the base drawing, using the NinjaPartyGameplayScreen
			// score sheet.
			NinjaPartyGameplayScreen.DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
		}
	}
}
