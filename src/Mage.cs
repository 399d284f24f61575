/*
 * Builds the mage's clip table from five sheets (attack, casting, walking, stopped, dying), eight
 * directions each, keeps it in a static field, and points each new mage at that table before
 * starting it standing facing down. Unlike the other characters shown, the mage's standing pose is
 * an 8-frame loop rather than a single frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Mage : Character
    {
        /// <summary>
        /// Static, so every Mage instance shares one dictionary and the same Animation objects; the
        /// first constructor call fills it.
        /// </summary>
        public static Dictionary<string, Animation> MageAnimations;
        public Mage()
        {
            // Rebuilds only when nothing is stored yet or the attack texture has been disposed; a
            // table that exists but lacks attack_right would make this lookup throw.
            if (MageAnimations == null || MageAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                MageAnimations = new Dictionary<string, Animation>();
                // Attack rows are 13 frames in the order right, up, upright, upleft, down,
                // downright, downleft, left, so row n starts at 13n; the entries here are added in
                // that same sheet order.
                MageAnimations.Add("attack_right", new Animation("Animations\\Mage-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_up", new Animation("Animations\\Mage-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_upright", new Animation("Animations\\Mage-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_upleft", new Animation("Animations\\Mage-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_down", new Animation("Animations\\Mage-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_downright", new Animation("Animations\\Mage-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_downleft", new Animation("Animations\\Mage-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("attack_left", new Animation("Animations\\Mage-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));

                // The casting sheet uses the same 13-frame, eight-row layout as the attack sheet,
                // so its starts match the attack starts one for one.
                MageAnimations.Add("cast_right", new Animation("Animations\\Mage-casting", 13, 0, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_up", new Animation("Animations\\Mage-casting", 13, 13, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_upright", new Animation("Animations\\Mage-casting", 13, 26, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_upleft", new Animation("Animations\\Mage-casting", 13, 39, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_down", new Animation("Animations\\Mage-casting", 13, 52, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_downright", new Animation("Animations\\Mage-casting", 13, 65, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_downleft", new Animation("Animations\\Mage-casting", 13, 78, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("cast_left", new Animation("Animations\\Mage-casting", 13, 91, Animation.AnimationTypeEnum.OneShot));

                // Walking rows are 8 frames; walk_left at row 7 covers frames 56 to 63.
                MageAnimations.Add("walk_right", new Animation("Animations\\Mage-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_up", new Animation("Animations\\Mage-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_upright", new Animation("Animations\\Mage-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_upleft", new Animation("Animations\\Mage-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_down", new Animation("Animations\\Mage-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_downright", new Animation("Animations\\Mage-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_downleft", new Animation("Animations\\Mage-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("walk_left", new Animation("Animations\\Mage-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Standing clips loop over 8 frames per row using the walking layout, so
                // stand_down takes frames 32 to 39 of the stopped sheet.
                MageAnimations.Add("stand_right", new Animation("Animations\\Mage-stopped", 8, 0, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_up", new Animation("Animations\\Mage-stopped", 8, 8, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_upright", new Animation("Animations\\Mage-stopped", 8, 16, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_upleft", new Animation("Animations\\Mage-stopped", 8, 24, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_down", new Animation("Animations\\Mage-stopped", 8, 32, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_downright", new Animation("Animations\\Mage-stopped", 8, 40, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_downleft", new Animation("Animations\\Mage-stopped", 8, 48, Animation.AnimationTypeEnum.Looping));
                MageAnimations.Add("stand_left", new Animation("Animations\\Mage-stopped", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Dying rows are 13 frames here, so dying_left runs from 91 to 103.
                MageAnimations.Add("dying_right", new Animation("Animations\\Mage-dying", 13, 0, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_up", new Animation("Animations\\Mage-dying", 13, 13, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_upright", new Animation("Animations\\Mage-dying", 13, 26, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_upleft", new Animation("Animations\\Mage-dying", 13, 39, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_down", new Animation("Animations\\Mage-dying", 13, 52, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_downright", new Animation("Animations\\Mage-dying", 13, 65, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_downleft", new Animation("Animations\\Mage-dying", 13, 78, Animation.AnimationTypeEnum.OneShot));
                MageAnimations.Add("dying_left", new Animation("Animations\\Mage-dying", 13, 91, Animation.AnimationTypeEnum.OneShot));
            }
            // The shared table is assigned, not copied, so all mages hold the same Animation
            // objects and a change to one clip's public fields shows on every mage.
            CharacterAnimations = MageAnimations;
            // Needs CharacterAnimations set first, since stand_down is read from it.
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            // Frame 9 of the 13-frame attack clip, within its 0 to 12 range.
            CharacterAttackFrame = 9;
        }
    }
}
