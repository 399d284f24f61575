/*
 * Builds the Black Mage and shares one static table of 40 animations, five actions times eight
 * facings, among all instances. The table is built on first use and again whenever its
 * attack_right texture has been disposed. In each action, a facing's third argument steps by its
 * second, so the eight facings take back-to-back runs of one sheet. Each new character then takes
 * a reference to the table, starts on stand_down and gets 1000 of 1000 hit points and attack frame
 * 9.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class BlackMage : Character
    {
        /// <summary>
        /// Every BlackMage holds a reference to this dictionary, not a copy. Replacing it only
        /// affects characters built afterwards.
        /// </summary>
        public static Dictionary<string, Animation> BlackMageAnimations;
        public BlackMage()
        {
            // Null is tested first so the attack_right lookup never runs on a missing table. Only
            // that one entry's texture is checked, and a rebuild replaces all 40 entries together.
            if (BlackMageAnimations == null || BlackMageAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                // A new dictionary rather than a cleared one, so characters made earlier keep the
                // table they already hold.
                BlackMageAnimations = new Dictionary<string, Animation>();
                // Attack uses 13 per facing with the third argument at 0, 13, 26 … 91, so the
                // eight facings cover 104 consecutive positions of the attack sheet. The facing
                // order is right, up, upright, upleft, down, downright, downleft, left.
                BlackMageAnimations.Add("attack_right", new Animation("Animations\\BlackMage-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_up", new Animation("Animations\\BlackMage-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_upright", new Animation("Animations\\BlackMage-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_upleft", new Animation("Animations\\BlackMage-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_down", new Animation("Animations\\BlackMage-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_downright", new Animation("Animations\\BlackMage-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_downleft", new Animation("Animations\\BlackMage-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("attack_left", new Animation("Animations\\BlackMage-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));

                // Casting repeats attack's 13-per-facing layout and facing order on its own sheet,
                // and is also OneShot.
                BlackMageAnimations.Add("cast_right", new Animation("Animations\\BlackMage-casting", 13, 0, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_up", new Animation("Animations\\BlackMage-casting", 13, 13, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_upright", new Animation("Animations\\BlackMage-casting", 13, 26, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_upleft", new Animation("Animations\\BlackMage-casting", 13, 39, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_down", new Animation("Animations\\BlackMage-casting", 13, 52, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_downright", new Animation("Animations\\BlackMage-casting", 13, 65, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_downleft", new Animation("Animations\\BlackMage-casting", 13, 78, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("cast_left", new Animation("Animations\\BlackMage-casting", 13, 91, Animation.AnimationTypeEnum.OneShot));

                // Walking loops with 8 per facing, so offsets run 0, 8 … 56 over 64 positions in
                // the same facing order. Keys must match the action_facing names they are looked
                // up by, such as stand_down below.
                BlackMageAnimations.Add("walk_right", new Animation("Animations\\BlackMage-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_up", new Animation("Animations\\BlackMage-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_upright", new Animation("Animations\\BlackMage-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_upleft", new Animation("Animations\\BlackMage-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_down", new Animation("Animations\\BlackMage-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_downright", new Animation("Animations\\BlackMage-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_downleft", new Animation("Animations\\BlackMage-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("walk_left", new Animation("Animations\\BlackMage-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Standing shares walking's 8-step layout. Its stand_down entry, at offset 32, is
                // where every new Black Mage starts.
                BlackMageAnimations.Add("stand_right", new Animation("Animations\\BlackMage-stopped", 8, 0, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_up", new Animation("Animations\\BlackMage-stopped", 8, 8, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_upright", new Animation("Animations\\BlackMage-stopped", 8, 16, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_upleft", new Animation("Animations\\BlackMage-stopped", 8, 24, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_down", new Animation("Animations\\BlackMage-stopped", 8, 32, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_downright", new Animation("Animations\\BlackMage-stopped", 8, 40, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_downleft", new Animation("Animations\\BlackMage-stopped", 8, 48, Animation.AnimationTypeEnum.Looping));
                BlackMageAnimations.Add("stand_left", new Animation("Animations\\BlackMage-stopped", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Dying goes back to 13 per facing, offsets 0 … 91, OneShot like attack.
                BlackMageAnimations.Add("dying_right", new Animation("Animations\\BlackMage-dying", 13, 0, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_up", new Animation("Animations\\BlackMage-dying", 13, 13, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_upright", new Animation("Animations\\BlackMage-dying", 13, 26, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_upleft", new Animation("Animations\\BlackMage-dying", 13, 39, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_down", new Animation("Animations\\BlackMage-dying", 13, 52, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_downright", new Animation("Animations\\BlackMage-dying", 13, 65, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_downleft", new Animation("Animations\\BlackMage-dying", 13, 78, Animation.AnimationTypeEnum.OneShot));
                BlackMageAnimations.Add("dying_left", new Animation("Animations\\BlackMage-dying", 13, 91, Animation.AnimationTypeEnum.OneShot));
            }
            // Read after the rebuild check, so a new character never takes a table whose
            // attack_right texture was already disposed.
            CharacterAnimations = BlackMageAnimations;
            // stand_down must exist in the table, or the dictionary indexer throws
            // KeyNotFoundException.
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            CharacterAttackFrame = 9;
            // The chained assignment sets both values to 1000, so the character starts at full
            // health.
            HitPoints = MaxHitPoints = 1000;
        }
    }
}
