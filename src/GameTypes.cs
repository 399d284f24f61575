/*
 * Declares the shared delegate signatures, enums, AI interface and input struct that the rest of
 * the game uses to talk about animations, timers, movement, game modes, maze cells, network
 * messages, screen states and teams.
 */
using System;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    public delegate void AnimationCompleteDelegate(object sender, EventArgs e);

    public delegate void OnStopWatchExpiredHandler(StopwatchTimer s);

    public delegate void OnTimerExpiredHandler(Timer t);

    /// <summary>
    /// N and W use the same values as NorthWall and WestWall in MazeAttributes.
    /// </summary>
    public enum Direction
    {
        N = 1,
        W = 2,
    }

    public enum GameMode
    {
        NinjaParty = 0,
        CatchAThief = 1,
        KnightsVsNinjas = 2,
        Assassin = 3,
        DeathRace = 4,
        NinjaBattleground = 5,
        NinjaParty2 = 6,
    }

    public interface IAI
    {
        /// <summary>
        /// Takes the character to drive, so one AI object can update whichever character it is
        /// handed each frame.
        /// </summary>
        void Update(GameTime gameTime, Character c);
        void Reset();
    }

    /// <summary>
    /// Values are distinct bits (1, 2, 4, 8) so one cell can carry several at once, e.g. NorthWall
    /// | Explored = 5.
    /// </summary>
    public enum MazeAttributes
    {
        NorthWall = 1,
        WestWall = 2,
        Explored = 4,
        TruePath = 8,
    }

    internal struct MoveKeys
    {
        public bool Up;
        public bool Down;
        public bool Left;
        public bool Right;
    }

    /// <summary>
    /// The byte base type caps every value at 255. The numbers come in groups: lobby messages at
    /// 0–3, menu flow at 10–15 and in-round messages from 20.
    /// </summary>
    public enum NetMessageType : byte
    {
        Ping = 0,
        LobbyCharacterState = 1,
        LobbyAttack = 2,
        LobbyStun = 3,
        GoToGameSelect = 10,
        GameSelectHighlight = 11,
        GoToTeamSelect = 12,
        StartGame = 13,
        GoToLobby = 14,
        GoToTeamSelectSwapped = 15,
        RoundReady = 20,
        RoundStart = 21,
        PlayerMove = 22,
        NpcMove = 23,
        GameAttack = 24,
        GameSmokeBomb = 25,
        GameStun = 26,
        GameKill = 27,
        StatueTouch = 28,
        RoundOver = 29,
        ZoneState = 30,
        ExtraMove = 31,
        DeathRaceShot = 32,
        SniperShot = 33,
        AssassinMark = 34,
        CoinCollected = 35,
        SniperSafeMark = 36,
        InstructionsGo = 37,
    }

    public enum ScreenState
    {
        TransitionOn = 0,
        Active = 1,
        TransitionOff = 2,
        Hidden = 3,
    }

    public enum Team
    {
        PC = 0,
        Sniper = 1,
        Knight = 2,
        Ninja = 3,
    }
}
