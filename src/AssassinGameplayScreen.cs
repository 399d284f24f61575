/*
 * Runs one assassin round. Crowd NPCs with AI and one character per player go into the shared
 * EnemiesAndPlayers list: snipers get a light and a shot count, and everyone else gets an Assassin
 * built from a crowd character. Input reaches DoAttack through GetMovementInput. A sniper shot
 * takes a million hit points from whoever overlaps the sniper, while an assassin strike only marks
 * its target. Update then kills marked victims that come within a living sniper's radius, and
 * rumbles an assassin's pad while another living assassin overlaps it. Sniper fire stays locked
 * until a 500 ms timer started in InitializeGame expires.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PlainSight;

internal class AssassinGameplayScreen : GamePlayScreen
{
	/// <summary>
	/// Gates sniper fire in GetMovementInput. It is reset to false by every InitializeGame and set
	/// true only by ControllingPlayerDelay_OnTimerExpired.
	/// </summary>
	private Timer ControllingPlayerDelay;

	private bool ControllingPlayerCanShoot;

	/// <summary>
	/// Screen-space layout for the instruction plate. Assassin text sits at x 167 and sniper text
	/// at x 780, both starting at y 345 with 72 between lines; the kill and shoot sentences each
	/// get their own row.
	/// </summary>
	private const float AssassinColumnX = 167f;

	private const float OrdersY = 345f;

	private const float OrderSpacing = 72f;

	private const float KillRowY = 561f;

	private const float ShootRowY = 417f;

	private const float SniperColumnX = 780f;

	public AssassinGameplayScreen(List<Player> ActivePlayers)
		: base(ActivePlayers)
	{
		CurrentGameMode = GameMode.Assassin;
	}

	protected override void InitializeGame()
	{
		base.InitializeGame();
		// Reset every round so a replayed round starts with sniper fire locked again.
		ControllingPlayerCanShoot = false;
		ControllingPlayerDelay = new Timer();
		ControllingPlayerDelay.MillisecondsUntilExpire = 500f;
		ControllingPlayerDelay.OnTimerExpired += ControllingPlayerDelay_OnTimerExpired;
		ControllingPlayerDelay.Start();
		// Counted across rounds and shown by DrawScoreSheet as "Rounds Played".
		Globals.RoundsPlayed++;
		for (int i = 0; i < Globals.OptionAssassinNPCCount; i++)
		{
			// Picks a random crowd type in the range 0 to CommonCrowdTypeCount minus one.
			Character character = Utility.CreateCrowdCharacter(Utility.Random.Next(Utility.CommonCrowdTypeCount));
			character.Brain = new AI();
			character.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
			EnemiesAndPlayers.Add(character);
		}
		foreach (Player player in PlayerList)
		{
			if (player.Team == Team.Sniper)
			{
				player.PlayerCharacter = new Sniper();
				// The light reaches one and a half times the kill radius used in Update; for
				// example, a radius of 200 gives a range of 300.
				player.PlayerCharacter.CharacterLight.Range = Globals.OptionSniperRadius * 3 / 2;
				Globals.KryptonLightEngine.Lights.Add(player.PlayerCharacter.CharacterLight);
				player.PlayerCharacter.IsNPC = false;
				player.PlayerCharacter.Tint = player.PlayerColor;
				player.PlayerCharacter.PlayerColor = player.PlayerColor;
				((Sniper)player.PlayerCharacter).ShotCount = Globals.OptionThiefAssassinShotCount;
			}
			else
			{
				// The assassin is built from a random crowd character of the same kind the NPCs
				// use, so it has no tint of its own, unlike the sniper.
				player.PlayerCharacter = new Assassin(Utility.CreateCrowdCharacter(Utility.Random.Next(Utility.CommonCrowdTypeCount)));
				player.PlayerCharacter.IsNPC = false;
			}
			player.PlayerCharacter.Position = Utility.GetRandomLocation(-600, -320, 600, 320);
			// Every player character starts facing pi/2.
			player.PlayerCharacter.FacingAngle = (float)Math.PI / 2f;
			EnemiesAndPlayers.Add(player.PlayerCharacter);
		}
	}

	private void ControllingPlayerDelay_OnTimerExpired(Timer t)
	{
		ControllingPlayerCanShoot = true;
	}

	public override void LoadContent()
	{
		base.LoadContent();
		LevelBackground = Globals.ContentManager.Load<Texture2D>("images\\floor");
		InstructionScreen = InstructionScreens.Plate(GameMode.Assassin);
	}

	protected override void DrawInstructions()
	{
		DrawAssassinInstructions(ScreenManager.SpriteBatch);
	}

	internal static void DrawAssassinInstructions(SpriteBatch sb)
	{
		SpriteFont font = Globals.InstructionFont;
		// English defaults, swapped for the Simplified Chinese set when Language is "schinese".
		string[] assassinLines = new string[3] { "Assassins:", "Find yourself", "Blend in" };
		string killSentence = "Kill NPCs";
		string[] sniperLines = new string[1] { "Snipers:" };
		string shootSentence = "Shoot assassins";
		string footnote = "Victims die only when seen!";
		if (Globals.Language == "schinese")
		{
			assassinLines = new string[3] { "刺客：", "寻找自己", "融入人群" };
			killSentence = "击杀 NPC";
			sniperLines = new string[1] { "狙击手：" };
			shootSentence = "射杀刺客";
			footnote = "受害者只在被看见时死亡！";
		}
		// One glyph serves both teams' sentences: the left mouse button on keyboard, the A button
		// on a pad.
		Texture2D attackButton = (ButtonGlyphs.UsingKeyboard ? ButtonGlyphs.MouseLeft : ButtonGlyphs.Get(Buttons.A));
		InstructionLayout.DrawLines(sb, font, assassinLines, AssassinColumnX, OrdersY, OrderSpacing, Color.Lime);
		InstructionLayout.DrawSentenceLeft(sb, font, killSentence, attackButton, null, AssassinColumnX, KillRowY, Color.Lime);
		InstructionLayout.DrawLines(sb, font, sniperLines, SniperColumnX, OrdersY, OrderSpacing, Color.Red);
		InstructionLayout.DrawSentenceLeft(sb, font, shootSentence, attackButton, null, SniperColumnX, ShootRowY, Color.Red);
		InstructionLayout.DrawFootnote(sb, font, footnote);
	}

	protected override void GetMovementInput(Player p, InputState input)
	{
		if (p.PlayerCharacter is Sniper)
		{
			// Uses IsButtonDown rather than a new press, so holding the button keeps firing. The
			// rate is limited only by CanAttackThisAnimationCycle inside DoAttack.
			if ((input.IsButtonDown(Buttons.A, p.PlayerIndex, out ActingPlayer) || input.IsButtonDown(Buttons.RightTrigger, p.PlayerIndex, out ActingPlayer)) && ControllingPlayerCanShoot)
			{
				DoAttack(p, EnemiesAndPlayers);
			}
			Vector2 vector = input.GetLeftThumbstick(p.PlayerIndex);
			// Both sticks steer the sniper. Their sum is clamped to length 1, so both pushed fully
			// right gives (2,0), which becomes (1,0).
			vector += input.GetRightThumbstick(p.PlayerIndex);
			if (vector.Length() > 1f)
			{
				vector.Normalize();
			}
			// Dead zone of 0.3. Below it the sniper is stopped only if it was moving, and nothing
			// else is applied this frame.
			if (!(vector != Vector2.Zero) || !(vector.Length() > 0.3f))
			{
				if (p.PlayerCharacter.CurrentCharacterState == Character.CharacterState.Moving)
				{
					p.Stop();
				}
				return;
			}
			// Flips Y because stick up is positive while screen Y grows downward.
			vector.Y *= -1f;
			// Speed follows the squared tilt, so half tilt (length 0.5) gives a factor of 0.25.
			p.PlayerCharacter.VelocityFactor = vector.LengthSquared();
			p.Move(vector);
			p.PlayerCharacter.FacingAngle = (float)Math.Atan2(vector.Y, vector.X);
		}
		else
		{
			if (input.IsNewButtonPress(Buttons.A, p.PlayerIndex, out ActingPlayer))
			{
				DoAttack(p, EnemiesAndPlayers);
			}
			// Assassins strike only on a fresh press, then move through the base handling.
			base.GetMovementInput(p, input);
		}
	}

	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		foreach (Player player in PlayerList)
		{
			// Stays false for snipers, so their pads are set to zero vibration every frame.
			bool assassinNearby = false;
			if (player.PlayerCharacter is Sniper)
			{
				// A sniper tinted Transparent gets its player color back each frame.
				if (player.PlayerCharacter != null && player.PlayerCharacter.Tint == Color.Transparent)
				{
					player.PlayerCharacter.Tint = player.PlayerCharacter.PlayerColor;
				}
				if (player.PlayerCharacter.Alive)
				{
					foreach (Character item in EnemiesAndPlayers)
					{
						// Skips the sniper itself and every assassin, so only NPCs and other
						// snipers can be finished this way.
						if (item != player.PlayerCharacter && !(item is Assassin))
						{
							Vector2 offset = player.PlayerCharacter.Position - item.Position;
							// Compares squared lengths to avoid a square root. With a radius of
							// 150, a marked victim dies once its squared distance is under 22500.
							if (offset.LengthSquared() < (float)Globals.OptionSniperRadius * (float)Globals.OptionSniperRadius && item.IsMarkedForDeath)
							{
								item.HitPoints -= 10000;
							}
						}
					}
				}
			}
			else
			{
				foreach (Character item in EnemiesAndPlayers)
				{
					// Looks only for other living assassins whose bounding boxes overlap this
					// one's, and stops at the first found.
					if (item != player.PlayerCharacter && !(item is Sniper) && item is Assassin && item.BoundingBox.Intersects(player.PlayerCharacter.BoundingBox) && item.Alive)
					{
						assassinNearby = true;
						break;
					}
				}
			}
			if (assassinNearby)
			{
				// Rumble runs while an overlap lasts and is cleared the first frame it ends.
				GamePad.SetVibration(player.PlayerIndex, 0.2f, 0.2f);
			}
			else
			{
				GamePad.SetVibration(player.PlayerIndex, 0f, 0f);
			}
		}
	}

	protected override void DoAttack(Player p, List<Character> EnemiesAndPlayers)
	{
		if (p.PlayerCharacter is Sniper)
		{
			Sniper sniper = (Sniper)p.PlayerCharacter;
			// A shot is refused until ResetAttackStatus runs at the end of the previous shot's
			// cooldown.
			if (!sniper.CanAttackThisAnimationCycle)
			{
				return;
			}
			Effects.GunSound.Play();
			sniper.CanAttackThisAnimationCycle = false;
			// Each shot gets a fresh timer lasting ShotCooldown, which re-enables firing when it
			// expires.
			sniper.ShotTimer = new Timer();
			sniper.ShotTimer.MillisecondsUntilExpire = sniper.ShotCooldown;
			sniper.ShotTimer.OnTimerExpired += sniper.ResetAttackStatus;
			sniper.ShotTimer.Start();
			sniper.ShotCount--;
			// The shot is spent and the cooldown started even when nothing overlaps.
			Character character = Character.FindOverlappingCharacter(sniper, EnemiesAndPlayers);
			if (character != null)
			{
				character.HitPoints -= 1000000;
				// Only hits on player characters score; shooting an NPC costs a shot for nothing.
				if (!character.IsNPC)
				{
					p.PlayerCharacter.Score++;
				}
			}
		}
		else if (p.PlayerCharacter.Alive)
		{
			p.PlayerCharacter.CanAttackThisAnimationCycle = false;
			Character target = Character.FindOverlappingCharacter(p.PlayerCharacter, EnemiesAndPlayers);
			// Targets that are already marked are ignored, so each victim adds to the score and
			// AssassinationCount once. The kill itself happens later, in Update.
			if (target != null && !target.IsMarkedForDeath)
			{
				Effects.AttackSound.Play();
				target.IsMarkedForDeath = true;
				p.PlayerCharacter.Score++;
				Globals.AssassinationCount++;
			}
		}
	}

	private void TurnOffVibration(Timer t)
	{
		GamePad.SetVibration((PlayerIndex)t.Payload, 0f, 0f);
	}

	protected override void DrawScore(GameTime gameTime)
	{
		base.DrawScore(gameTime);
		ScreenManager.SpriteBatch.Begin();
		// Draws the sheet in its own Begin/End after the base score drawing.
		DrawScoreSheet(ScreenManager.SpriteBatch, font, camera, PlayerList, CharacterScorePositions);
		ScreenManager.SpriteBatch.End();
	}

	/// <summary>
	/// Draws each player's name and score at CharacterScorePositions indexed by Slot. It then draws
	/// three centered lines, anchored on the screen center and shifted by player count.
	/// </summary>
	internal static void DrawScoreSheet(SpriteBatch sb, SpriteFont font, Camera2D camera, List<Player> PlayerList, Vector2[] CharacterScorePositions)
	{
		string killsLabel = "kills: ";
		string murderLabel = "murders: ";
		string playedLabel = "Rounds Played: ";
		string totalsLabel = "Total Assasinations: ";
		string tip = "Try switching teams and see who can get more kills!";
		if (Globals.Language == "schinese")
		{
			killsLabel = "击杀：";
			murderLabel = "暗杀：";
			playedLabel = "已进行回合：";
			totalsLabel = "累计暗杀：";
			tip = "试着切换阵营，看看谁能击杀更多对手！";
		}
		foreach (Player player in PlayerList)
		{
			Vector2 scorePosition = CharacterScorePositions[player.Slot];
			// Snipers are labelled with kills and assassins with murders; the number is the
			// character's Score.
			string playerScoreMessage = ((player.Team == Team.Sniper) ? killsLabel : murderLabel) + player.PlayerCharacter.Score;
			GamePlayScreen.DrawPanelLine(sb, font, player.PlayerName, scorePosition, player.PlayerColor);
			// The score line sits one panel line spacing below the name.
			GamePlayScreen.DrawPanelLine(sb, font, playerScoreMessage, scorePosition + new Vector2(0f, GamePlayScreen.PanelLineSpacing(font)), player.PlayerColor);
		}
		// Rounds played goes 50 above this anchor, the assassination total sits on it, and the tip
		// goes 100 below.
		Vector2 vector = camera.ScreenCenter + GamePlayScreen.CenteredBlockOffset(PlayerList.Count);
		string text = playedLabel + Globals.RoundsPlayed;
		GamePlayScreen.DrawCenteredShadowed(sb, font, text, vector + new Vector2(0f, -50f), Color.LightBlue);
		text = totalsLabel + Globals.AssassinationCount;
		GamePlayScreen.DrawCenteredShadowed(sb, font, text, vector, Color.LightBlue);
		text = tip;
		GamePlayScreen.DrawCenteredShadowed(sb, font, text, vector + new Vector2(0f, 100f), Color.LightBlue);
	}
}
