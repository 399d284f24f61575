/*
 * Builds the red knight's clip table into a static dictionary from attack, walking, stopped and
 * dying sheets, eight directions each, and starts every knight standing facing down with 1000 hit
 * points. Its dying clips are 9 frames long, shorter than those of the other characters shown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class RedKnight : Character
    {
        /// <summary>
        /// Static, so all RedKnight instances share one dictionary and one set of Animation
        /// objects.
        /// </summary>
        public static Dictionary<string, Animation> RedKnightAnimations;
        public RedKnight()
        {
            // The table is reloaded when absent or when its attack texture has been disposed; any
            // existing table must contain attack_right for this test to run without throwing.
            if (RedKnightAnimations == null || RedKnightAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                // A new dictionary per rebuild keeps Add from throwing on keys that already exist.
                RedKnightAnimations = new Dictionary<string, Animation>();
                // Attack rows are 13 frames in the sheet order right, up, upright, upleft, down,
                // downright, downleft, left; entries are added out of that order but each start is
                // still 13 × row, e.g. down at row 4 is 52.
                RedKnightAnimations.Add("attack_right", new Animation("Animations\\RedKnight-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_left", new Animation("Animations\\RedKnight-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_up", new Animation("Animations\\RedKnight-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_down", new Animation("Animations\\RedKnight-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_upright", new Animation("Animations\\RedKnight-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_upleft", new Animation("Animations\\RedKnight-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_downright", new Animation("Animations\\RedKnight-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("attack_downleft", new Animation("Animations\\RedKnight-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));

                // Walking rows are 8 frames, so walk_upleft at row 3 covers frames 24 to 31.
                RedKnightAnimations.Add("walk_right", new Animation("Animations\\RedKnight-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_up", new Animation("Animations\\RedKnight-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_upright", new Animation("Animations\\RedKnight-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_upleft", new Animation("Animations\\RedKnight-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_down", new Animation("Animations\\RedKnight-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_downright", new Animation("Animations\\RedKnight-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_downleft", new Animation("Animations\\RedKnight-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("walk_left", new Animation("Animations\\RedKnight-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // One frame per direction; the stopped sheet orders them down, downleft, left,
                // upleft, up, upright, right, downright, so stand_right is index 6.
                RedKnightAnimations.Add("stand_right", new Animation("Animations\\RedKnight-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_left", new Animation("Animations\\RedKnight-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_up", new Animation("Animations\\RedKnight-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_down", new Animation("Animations\\RedKnight-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_upright", new Animation("Animations\\RedKnight-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_upleft", new Animation("Animations\\RedKnight-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_downright", new Animation("Animations\\RedKnight-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                RedKnightAnimations.Add("stand_downleft", new Animation("Animations\\RedKnight-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                // Dying rows hold 9 frames, so row n starts at 9n and dying_left covers 63 to 71,
                // needing a sheet of at least 72 frames.
                RedKnightAnimations.Add("dying_right", new Animation("Animations\\RedKnight-dying", 9, 0, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_up", new Animation("Animations\\RedKnight-dying", 9, 9, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_upright", new Animation("Animations\\RedKnight-dying", 9, 18, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_upleft", new Animation("Animations\\RedKnight-dying", 9, 27, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_down", new Animation("Animations\\RedKnight-dying", 9, 36, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_downright", new Animation("Animations\\RedKnight-dying", 9, 45, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_downleft", new Animation("Animations\\RedKnight-dying", 9, 54, Animation.AnimationTypeEnum.OneShot));
                RedKnightAnimations.Add("dying_left", new Animation("Animations\\RedKnight-dying", 9, 63, Animation.AnimationTypeEnum.OneShot));
            }

            // Must come before the next line, which reads stand_down from this shared table.
            CharacterAnimations = RedKnightAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            // Index 9 falls inside the 0 to 12 range of the attack clips.
            CharacterAttackFrame = 9;
            // Chained assignment starts the knight at full health.
            HitPoints = MaxHitPoints = 1000;
        }
    }
}
