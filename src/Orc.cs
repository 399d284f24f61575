/*
 * Fills a static, shared table of orc clips from four sheets with eight directional clips per
 * action, then starts each orc standing facing down with 100 hit points. Clips are rebuilt only
 * when the table is missing or its attack texture has been disposed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Orc : Character
    {
        /// <summary>
        /// One dictionary shared by all Orc instances; later constructors reuse its clips unless
        /// the rebuild test below passes.
        /// </summary>
        public static Dictionary<string, Animation> OrcAnimations;
        public Orc()
        {
            // Checking one entry covers the table because every clip is loaded in the same block;
            // a non-null table must hold attack_right or this lookup throws.
            if (OrcAnimations == null || OrcAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                // Starting from an empty dictionary keeps each Add from hitting a duplicate key,
                // which would throw.
                OrcAnimations = new Dictionary<string, Animation>();
                // Attack rows hold 13 frames each in the order right, up, upright, upleft, down,
                // downright, downleft, left, so each start is 13 × row, e.g. left at 91.
                OrcAnimations.Add("attack_right", new Animation("Animations\\Orc-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_up", new Animation("Animations\\Orc-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_upright", new Animation("Animations\\Orc-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_upleft", new Animation("Animations\\Orc-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_down", new Animation("Animations\\Orc-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_downright", new Animation("Animations\\Orc-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_downleft", new Animation("Animations\\Orc-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("attack_left", new Animation("Animations\\Orc-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));

                // Walking rows are 8 frames, so the start is 8 × row; walk_down is row 4, frames
                // 32 to 39.
                OrcAnimations.Add("walk_right", new Animation("Animations\\Orc-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_up", new Animation("Animations\\Orc-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_upright", new Animation("Animations\\Orc-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_upleft", new Animation("Animations\\Orc-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_down", new Animation("Animations\\Orc-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_downright", new Animation("Animations\\Orc-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_downleft", new Animation("Animations\\Orc-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("walk_left", new Animation("Animations\\Orc-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // The stopped sheet holds a single frame per direction, listed here in sheet order
                // starting from down and turning through left, up and right.
                OrcAnimations.Add("stand_down", new Animation("Animations\\Orc-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_downleft", new Animation("Animations\\Orc-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_left", new Animation("Animations\\Orc-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_upleft", new Animation("Animations\\Orc-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_up", new Animation("Animations\\Orc-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_upright", new Animation("Animations\\Orc-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_right", new Animation("Animations\\Orc-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                OrcAnimations.Add("stand_downright", new Animation("Animations\\Orc-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));

                // Dying uses the same 13-frame rows as attack, ending at frame 103.
                OrcAnimations.Add("dying_right", new Animation("Animations\\Orc-dying", 13, 0, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_up", new Animation("Animations\\Orc-dying", 13, 13, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_upright", new Animation("Animations\\Orc-dying", 13, 26, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_upleft", new Animation("Animations\\Orc-dying", 13, 39, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_down", new Animation("Animations\\Orc-dying", 13, 52, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_downright", new Animation("Animations\\Orc-dying", 13, 65, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_downleft", new Animation("Animations\\Orc-dying", 13, 78, Animation.AnimationTypeEnum.OneShot));
                OrcAnimations.Add("dying_left", new Animation("Animations\\Orc-dying", 13, 91, Animation.AnimationTypeEnum.OneShot));
            }
            // Every orc points at the same dictionary, and it must be assigned before the
            // stand_down lookup below.
            CharacterAnimations = OrcAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            // The orc's attack frame is 6, earlier in the 13-frame attack clip than the 9 set for
            // the troll, mage and knight.
            CharacterAttackFrame = 6;
            // Current and maximum hit points both start at 100.
            HitPoints = MaxHitPoints = 100;
        }
    }
}
