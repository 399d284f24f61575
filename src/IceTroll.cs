/*
 * Gives the ice troll its clip table, built from four sheets (attack, walking, stopped, dying)
 * with eight directional clips per action, then starts it standing facing down with 1000 hit
 * points. The table is rebuilt only when missing or when its attack texture has been disposed;
 * otherwise the existing table is kept.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class IceTroll : Character
    {
        public IceTroll()
        {
            // A disposed texture can no longer be drawn, so every clip is loaded again; checking
            // one entry stands for the whole table because all clips are created together. A
            // non-null table must contain attack_right or this lookup throws.
            if (CharacterAnimations == null || CharacterAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                // A fresh dictionary is needed because Add throws on a duplicate key, so each name
                // below may appear only once.
                CharacterAnimations = new Dictionary<string, Animation>();
                // The attack sheet holds 13 frames per direction in the order right, up, upright,
                // upleft, down, downright, downleft, left, so each start is 13 times the row
                // index; left is row 7, giving frames 91 to 103.
                CharacterAnimations.Add("attack_right", new Animation("Animations\\IceTroll-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_left", new Animation("Animations\\IceTroll-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_up", new Animation("Animations\\IceTroll-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_down", new Animation("Animations\\IceTroll-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_upright", new Animation("Animations\\IceTroll-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_upleft", new Animation("Animations\\IceTroll-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_downright", new Animation("Animations\\IceTroll-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("attack_downleft", new Animation("Animations\\IceTroll-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));

                // Walking rows are 8 frames each in the same direction order, so walk_left starts
                // at 7 × 8 = 56 and ends at 63.
                CharacterAnimations.Add("walk_right", new Animation("Animations\\IceTroll-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_up", new Animation("Animations\\IceTroll-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_upright", new Animation("Animations\\IceTroll-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_upleft", new Animation("Animations\\IceTroll-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_down", new Animation("Animations\\IceTroll-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_downright", new Animation("Animations\\IceTroll-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_downleft", new Animation("Animations\\IceTroll-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("walk_left", new Animation("Animations\\IceTroll-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // The stopped sheet has one frame per direction in a different order: down 0,
                // downleft 1, left 2, upleft 3, up 4, upright 5, right 6, downright 7.
                CharacterAnimations.Add("stand_right", new Animation("Animations\\IceTroll-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_left", new Animation("Animations\\IceTroll-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_up", new Animation("Animations\\IceTroll-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_down", new Animation("Animations\\IceTroll-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_upright", new Animation("Animations\\IceTroll-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_upleft", new Animation("Animations\\IceTroll-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_downright", new Animation("Animations\\IceTroll-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                CharacterAnimations.Add("stand_downleft", new Animation("Animations\\IceTroll-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                // Dying rows are 17 frames long, so the eighth row, left, starts at 7 × 17 = 119
                // and the sheet must hold at least 136 frames.
                CharacterAnimations.Add("dying_right", new Animation("Animations\\IceTroll-dying", 17, 0, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_up", new Animation("Animations\\IceTroll-dying", 17, 17, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_upright", new Animation("Animations\\IceTroll-dying", 17, 34, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_upleft", new Animation("Animations\\IceTroll-dying", 17, 51, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_down", new Animation("Animations\\IceTroll-dying", 17, 68, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_downright", new Animation("Animations\\IceTroll-dying", 17, 85, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_downleft", new Animation("Animations\\IceTroll-dying", 17, 102, Animation.AnimationTypeEnum.OneShot));
                CharacterAnimations.Add("dying_left", new Animation("Animations\\IceTroll-dying", 17, 119, Animation.AnimationTypeEnum.OneShot));
            }

            // Runs after the table is ready so the stand_down lookup finds an entry.
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            // The value lies inside the 13-frame attack clips, whose indices run 0 to 12.
            CharacterAttackFrame = 9;
            // The chained assignment gives current and maximum hit points the same value, so the
            // troll starts at full health.
            HitPoints = MaxHitPoints = 1000;
        }
    }
}
