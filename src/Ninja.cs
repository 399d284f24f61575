/*
 * Defines a Character subclass whose constructor builds one named-animation dictionary shared by
 * every instance, on first use and again whenever the attack_right texture has been disposed, then
 * points the new instance at it. A rebuild makes a new dictionary, so instances constructed
 * earlier keep their reference to the old one while later ones get the new one. Each instance
 * starts on the stand_down animation with 100 hit points and keeps its own smoke bomb count.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Ninja : Character
    {
        /// <summary>
        /// Static, so it is shared by all instances; it stays null until the first constructor
        /// runs.
        /// </summary>
        public static Dictionary<string, Animation> NinjaAnimations;

        /// <summary>
        /// True only while at least one bomb remains; zero or a negative count gives false.
        /// </summary>
        public bool CanThrowSmoke { get { return SmokeBombs > 0; } }
        /// <summary>
        /// The field initializer reads the option each time an instance is constructed, so a later
        /// change to the option affects only instances made after it.
        /// </summary>
        public int SmokeBombs = Globals.OptionNinjaPartySmokeBombs;

        public Ninja()
        {
            // Rebuild the shared animations when their texture has been disposed.
            if (NinjaAnimations == null
                || NinjaAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                // A fresh dictionary is created instead of clearing the old one, so characters
                // already holding the previous dictionary are left untouched.
                NinjaAnimations = new Dictionary<string, Animation>();
                // The third argument is a distinct multiple of the 13-frame count, 0 through 91,
                // one per direction, and attacks are OneShot.
                NinjaAnimations.Add("attack_right", new Animation("Animations\\Ninja-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_left", new Animation("Animations\\Ninja-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_up", new Animation("Animations\\Ninja-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_down", new Animation("Animations\\Ninja-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_upright", new Animation("Animations\\Ninja-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_upleft", new Animation("Animations\\Ninja-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_downright", new Animation("Animations\\Ninja-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("attack_downleft", new Animation("Animations\\Ninja-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));

                // The 8-frame walk rows use multiples of 8 from 0 to 56, but the directions come
                // in a different order than for attacks, so each key must be matched to its own
                // number.
                NinjaAnimations.Add("walk_right", new Animation("Animations\\Ninja-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_up", new Animation("Animations\\Ninja-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_upright", new Animation("Animations\\Ninja-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_upleft", new Animation("Animations\\Ninja-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_down", new Animation("Animations\\Ninja-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_downright", new Animation("Animations\\Ninja-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_downleft", new Animation("Animations\\Ninja-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("walk_left", new Animation("Animations\\Ninja-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // Standing poses have a single frame each, and the third argument runs 0 to 7 in
                // yet another direction order.
                NinjaAnimations.Add("stand_right", new Animation("Animations\\Ninja-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_left", new Animation("Animations\\Ninja-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_up", new Animation("Animations\\Ninja-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_down", new Animation("Animations\\Ninja-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_upright", new Animation("Animations\\Ninja-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_upleft", new Animation("Animations\\Ninja-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_downright", new Animation("Animations\\Ninja-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                NinjaAnimations.Add("stand_downleft", new Animation("Animations\\Ninja-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                // Dying rows use multiples of 11 from 0 to 77 and are OneShot like attacks.
                NinjaAnimations.Add("dying_right", new Animation("Animations\\Ninja-dying", 11, 0, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_up", new Animation("Animations\\Ninja-dying", 11, 11, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_upright", new Animation("Animations\\Ninja-dying", 11, 22, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_upleft", new Animation("Animations\\Ninja-dying", 11, 33, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_down", new Animation("Animations\\Ninja-dying", 11, 44, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_downright", new Animation("Animations\\Ninja-dying", 11, 55, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_downleft", new Animation("Animations\\Ninja-dying", 11, 66, Animation.AnimationTypeEnum.OneShot));
                NinjaAnimations.Add("dying_left", new Animation("Animations\\Ninja-dying", 11, 77, Animation.AnimationTypeEnum.OneShot));
            }

            // Assigns the shared dictionary by reference, so every instance reads the same
            // Animation objects.
            CharacterAnimations = NinjaAnimations;
            // The last argument evaluates to 1 / 0.1 = 10.
            this.CurrentAnimation = new AnimationInstance(this.CharacterAnimations["stand_down"], 0, 1.0f / 0.1f);
            // The value 9 is a frame position inside the 13-frame attack animations.
            CharacterAttackFrame = 9;
            // The chained assignment sets both values to 100.
            HitPoints = MaxHitPoints = 100;
        }
    }
}
