/*
 * Builds the Blue Knight the same way as BlackMage: a static animation table shared by reference,
 * rebuilt when missing or when its attack_right texture is disposed. Each new character then
 * starts on stand_down with 1000 hit points. This table has no casting set and holds 32 entries.
 * Its standing poses are single entries in a different facing order, and dying takes 9 per facing
 * instead of 13.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class BlueKnight : Character
    {
        /// <summary>
        /// One dictionary for all Blue Knights. Reassigning it leaves characters already built
        /// holding the old one.
        /// </summary>
        public static Dictionary<string, Animation> BlueKnightAnimations;
        public BlueKnight()
        {
            // The null test runs first so the lookup cannot fail on a missing table. A disposed
            // attack_right texture alone triggers a rebuild of all 32 entries.
            if (BlueKnightAnimations == null || BlueKnightAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                BlueKnightAnimations = new Dictionary<string, Animation>();
                // The entries are added out of offset order, but the layout matches BlackMage's:
                // right 0, up 13, upright 26, upleft 39, down 52, downright 65, downleft 78, left
                // 91, 13 each. Adding the same key twice would throw, so each facing appears once.
                BlueKnightAnimations.Add("attack_right", new Animation("Animations\\BlueKnight-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_left", new Animation("Animations\\BlueKnight-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_up", new Animation("Animations\\BlueKnight-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_down", new Animation("Animations\\BlueKnight-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_upright", new Animation("Animations\\BlueKnight-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_upleft", new Animation("Animations\\BlueKnight-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_downright", new Animation("Animations\\BlueKnight-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("attack_downleft", new Animation("Animations\\BlueKnight-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));

                // Walking loops with 8 per facing at 0, 8 … 56, in the order right, up, upright,
                // upleft, down, downright, downleft, left.
                BlueKnightAnimations.Add("walk_right", new Animation("Animations\\BlueKnight-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_up", new Animation("Animations\\BlueKnight-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_upright", new Animation("Animations\\BlueKnight-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_upleft", new Animation("Animations\\BlueKnight-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_down", new Animation("Animations\\BlueKnight-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_downright", new Animation("Animations\\BlueKnight-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_downleft", new Animation("Animations\\BlueKnight-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("walk_left", new Animation("Animations\\BlueKnight-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Each standing pose has a count of 1, and the offsets follow a different facing
                // order: down 0, downleft 1, left 2, upleft 3, up 4, upright 5, right 6, downright
                // 7. Eight consecutive positions therefore hold one pose per facing. A new stopped
                // sheet must keep this mapping, not the walk order.
                BlueKnightAnimations.Add("stand_right", new Animation("Animations\\BlueKnight-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_left", new Animation("Animations\\BlueKnight-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_up", new Animation("Animations\\BlueKnight-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_down", new Animation("Animations\\BlueKnight-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_upright", new Animation("Animations\\BlueKnight-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_upleft", new Animation("Animations\\BlueKnight-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_downright", new Animation("Animations\\BlueKnight-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                BlueKnightAnimations.Add("stand_downleft", new Animation("Animations\\BlueKnight-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                // Dying has 9 per facing, offsets 0, 9 … 63 over 72 positions, in the walking
                // facing order, and is OneShot.
                BlueKnightAnimations.Add("dying_right", new Animation("Animations\\BlueKnight-dying", 9, 0, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_up", new Animation("Animations\\BlueKnight-dying", 9, 9, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_upright", new Animation("Animations\\BlueKnight-dying", 9, 18, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_upleft", new Animation("Animations\\BlueKnight-dying", 9, 27, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_down", new Animation("Animations\\BlueKnight-dying", 9, 36, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_downright", new Animation("Animations\\BlueKnight-dying", 9, 45, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_downleft", new Animation("Animations\\BlueKnight-dying", 9, 54, Animation.AnimationTypeEnum.OneShot));
                BlueKnightAnimations.Add("dying_left", new Animation("Animations\\BlueKnight-dying", 9, 63, Animation.AnimationTypeEnum.OneShot));
            }

            // Read from the static field after the rebuild check, so the knight never starts on a
            // table whose attack_right texture was already disposed.
            CharacterAnimations = BlueKnightAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            CharacterAttackFrame = 9;
            // One chained assignment sets both hit point values to 1000.
            HitPoints = MaxHitPoints = 1000;
        }
    }
}
