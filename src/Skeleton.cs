/*
 * Gives a skeleton character its animation set and starting stats. The constructor builds one
 * static table of named animations shared by every skeleton. It rebuilds the table only when it is
 * missing or its attack texture has been disposed. It then points the character's animation table
 * at it and starts the standing-down pose.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
namespace PlainSight
{
    /// <summary>
    /// Inherits all behaviour from Character and only configures animations and stats in its
    /// constructor.
    /// </summary>
    public class Skeleton : Character
    {
        /// <summary>
        /// Shared by all Skeleton instances; each key combines an action (attack, walk, stand,
        /// dying) with one of eight facings.
        /// </summary>
        public static Dictionary<string, Animation> SkeletonAnimations;

        public Skeleton()
        {
            // A disposed attack texture is the only staleness check, and the check indexes
            // attack_right, so the table must always contain that key. A rebuild replaces the
            // dictionary, which leaves earlier skeletons holding the old one.
            if (SkeletonAnimations == null || SkeletonAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                SkeletonAnimations = new Dictionary<string, Animation>();
                // Each attack entry uses 10 as its second argument and steps its third by 10 per
                // facing, from 0 for right to 70 for left; walk and dying follow the same pattern
                // with 9.
                SkeletonAnimations.Add("attack_right", new Animation("Animations\\skel-attack", 10, 0, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_up", new Animation("Animations\\skel-attack", 10, 10, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_upright", new Animation("Animations\\skel-attack", 10, 20, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_upleft", new Animation("Animations\\skel-attack", 10, 30, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_down", new Animation("Animations\\skel-attack", 10, 40, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_downright", new Animation("Animations\\skel-attack", 10, 50, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_downleft", new Animation("Animations\\skel-attack", 10, 60, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("attack_left", new Animation("Animations\\skel-attack", 10, 70, Animation.AnimationTypeEnum.OneShot));

                // Walk and stand loop, while attack and dying play once, as set by the type
                // passed.
                SkeletonAnimations.Add("walk_right", new Animation("Animations\\skel-walking", 9, 0, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_up", new Animation("Animations\\skel-walking", 9, 9, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_upright", new Animation("Animations\\skel-walking", 9, 18, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_upleft", new Animation("Animations\\skel-walking", 9, 27, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_down", new Animation("Animations\\skel-walking", 9, 36, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_downright", new Animation("Animations\\skel-walking", 9, 45, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_downleft", new Animation("Animations\\skel-walking", 9, 54, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("walk_left", new Animation("Animations\\skel-walking", 9, 63, Animation.AnimationTypeEnum.Looping));

                // The standing poses use 1 and a third argument from 0 to 7 in a different facing
                // order, for example down 0, downleft 1, left 2, right 6.
                SkeletonAnimations.Add("stand_right", new Animation("Animations\\skel-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_left", new Animation("Animations\\skel-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_up", new Animation("Animations\\skel-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_down", new Animation("Animations\\skel-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_upright", new Animation("Animations\\skel-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_upleft", new Animation("Animations\\skel-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_downright", new Animation("Animations\\skel-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                SkeletonAnimations.Add("stand_downleft", new Animation("Animations\\skel-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                SkeletonAnimations.Add("dying_right", new Animation("Animations\\skel-dying", 9, 0, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_up", new Animation("Animations\\skel-dying", 9, 9, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_upright", new Animation("Animations\\skel-dying", 9, 18, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_upleft", new Animation("Animations\\skel-dying", 9, 27, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_down", new Animation("Animations\\skel-dying", 9, 36, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_downright", new Animation("Animations\\skel-dying", 9, 45, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_downleft", new Animation("Animations\\skel-dying", 9, 54, Animation.AnimationTypeEnum.OneShot));
                SkeletonAnimations.Add("dying_left", new Animation("Animations\\skel-dying", 9, 63, Animation.AnimationTypeEnum.OneShot));

            }
            // Assigns the shared dictionary itself, so every skeleton reads the same table.
            CharacterAnimations = SkeletonAnimations;

            // Every skeleton starts in the standing-down pose.
            CurrentAnimation = new AnimationInstance(
                 CharacterAnimations["stand_down"],
                 0,   // Time so far in animation frame
                 10f);   // FPS
            CharacterAttackFrame = 6;
            // Each skeleton starts at full health, with both values set to 100.
            HitPoints = MaxHitPoints = 100;
        }
    }
}
