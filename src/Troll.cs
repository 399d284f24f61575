/*
 * Builds one animation table, shared by every troll through a static field, the first time a troll
 * is made or after its textures have been disposed, then points the new troll at it and sets its
 * starting animation, attack frame and hit points. The table maps 32 names, an action (attack,
 * walk, stand, dying) joined to one of eight directions, to animations taken from one sheet per
 * action.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    public class Troll : Character
    {
        public static Dictionary<string, Animation> TrollAnimations;
        public Troll()
        {
            // Only attack_right's texture is checked; when it is disposed the whole table is built
            // again into a fresh dictionary, so Add never meets a key already present.
            if (TrollAnimations == null || TrollAnimations["attack_right"].AnimationTexture.IsDisposed)
            {
                TrollAnimations = new Dictionary<string, Animation>();
                // For attack the second argument is 13 each time and the third steps by 13 in the
                // order right 0, up 13, upright 26, upleft 39, down 52, downright 65, downleft 78,
                // left 91, though the lines are listed in another order.
                TrollAnimations.Add("attack_right", new Animation("Animations\\Troll-attack", 13, 0, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_left", new Animation("Animations\\Troll-attack", 13, 91, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_up", new Animation("Animations\\Troll-attack", 13, 13, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_down", new Animation("Animations\\Troll-attack", 13, 52, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_upright", new Animation("Animations\\Troll-attack", 13, 26, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_upleft", new Animation("Animations\\Troll-attack", 13, 39, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_downright", new Animation("Animations\\Troll-attack", 13, 65, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("attack_downleft", new Animation("Animations\\Troll-attack", 13, 78, Animation.AnimationTypeEnum.OneShot));

                // Walk uses the same direction order as attack, stepping by 8 from right at 0 to
                // left at 56.
                TrollAnimations.Add("walk_right", new Animation("Animations\\Troll-walking", 8, 0, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_up", new Animation("Animations\\Troll-walking", 8, 8, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_upright", new Animation("Animations\\Troll-walking", 8, 16, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_upleft", new Animation("Animations\\Troll-walking", 8, 24, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_down", new Animation("Animations\\Troll-walking", 8, 32, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_downright", new Animation("Animations\\Troll-walking", 8, 40, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_downleft", new Animation("Animations\\Troll-walking", 8, 48, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("walk_left", new Animation("Animations\\Troll-walking", 8, 56, Animation.AnimationTypeEnum.Looping));

                // The stopped sheet keeps a different direction order from the other three: down
                // 0, downleft 1, left 2, upleft 3, up 4, upright 5, right 6, downright 7.
                TrollAnimations.Add("stand_right", new Animation("Animations\\Troll-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_left", new Animation("Animations\\Troll-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_up", new Animation("Animations\\Troll-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_down", new Animation("Animations\\Troll-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_upright", new Animation("Animations\\Troll-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_upleft", new Animation("Animations\\Troll-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_downright", new Animation("Animations\\Troll-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                TrollAnimations.Add("stand_downleft", new Animation("Animations\\Troll-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));

                // Dying steps by 17 in the attack order, from right at 0 to left at 119.
                TrollAnimations.Add("dying_right", new Animation("Animations\\Troll-dying", 17, 0, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_up", new Animation("Animations\\Troll-dying", 17, 17, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_upright", new Animation("Animations\\Troll-dying", 17, 34, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_upleft", new Animation("Animations\\Troll-dying", 17, 51, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_down", new Animation("Animations\\Troll-dying", 17, 68, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_downright", new Animation("Animations\\Troll-dying", 17, 85, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_downleft", new Animation("Animations\\Troll-dying", 17, 102, Animation.AnimationTypeEnum.OneShot));
                TrollAnimations.Add("dying_left", new Animation("Animations\\Troll-dying", 17, 119, Animation.AnimationTypeEnum.OneShot));
            }

            // The troll holds the shared dictionary itself, so a later rebuild replaces the static
            // field while trolls made earlier keep the table they were given.
            CharacterAnimations = TrollAnimations;
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
            // Assigned after Character's constructor has run, so these values replace any it sets.
            CharacterAttackFrame = 9;
            // Both set to 1000, so a new troll starts at full health.
            HitPoints = MaxHitPoints = 1000;
        }
    }
}
