/*
 * Builds a name-to-Animation table for the Ogre character and shares it among Ogre instances
 * through a static field. The constructor rebuilds the table only if it is null or the
 * "attack_right" texture has been disposed. It then gives the instance that table, starts it on
 * "stand_down" and sets its attack frame and hit points. Attack, walk, stand and dying each have
 * eight direction entries, 32 keys in all. The Ogre's starting health, 800, is lower than the 1000
 * used by the other classes in this document.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace PlainSight;
//create dictionary which will contain the animations with key value format
public class Ogre : Character
{
    /// <summary>
    /// Static table reused by every Ogre. It stays null until the first Ogre is built and is
    /// replaced by a new Dictionary when its probe texture is disposed. Keys join an action and a
    /// direction name, such as "walk_downright".
    /// </summary>
    public static Dictionary<string, Animation> OgreAnimations;

    /// <summary>
    /// First makes sure the shared table is present and not disposed, then configures this instance
    /// from it. The assignments below index into the table, so they rely on that order.
    /// </summary>
    public Ogre()
    {
        // True when the table is missing or when the texture of "attack_right" reports IsDisposed.
        // Only that entry is checked. The key must survive any edit to the table, or this indexer
        // throws KeyNotFoundException once the field is set.
        if (!(OgreAnimations != null && !OgreAnimations["attack_right"].AnimationTexture.IsDisposed))
        {
            // Attack and dying entries both pass 11 as the second argument and step their third
            // argument by 11 in the order right, up, upright, upleft, down, downright, downleft,
            // left. attack_left is therefore 7 × 11 = 77, and dying_left matches it. Walking uses
            // the same order with steps of 8, reaching 56 for walk_left. Standing passes 1 with
            // indices 0 to 7 in the order down, downleft, left, upleft, up, upright, right,
            // downright. Attack and dying are OneShot, and walk and stand are Looping. Duplicated
            // keys would throw ArgumentException from the initializer's Add.
            OgreAnimations = new Dictionary<string, Animation>
            {
                {
                    "attack_right",
                    new Animation("Animations\\Ogre-attack", 11, 0, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_up",
                    new Animation("Animations\\Ogre-attack", 11, 11, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upright",
                    new Animation("Animations\\Ogre-attack", 11, 22, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upleft",
                    new Animation("Animations\\Ogre-attack", 11, 33, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_down",
                    new Animation("Animations\\Ogre-attack", 11, 44, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downright",
                    new Animation("Animations\\Ogre-attack", 11, 55, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downleft",
                    new Animation("Animations\\Ogre-attack", 11, 66, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_left",
                    new Animation("Animations\\Ogre-attack", 11, 77, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "walk_right",
                    new Animation("Animations\\Ogre-walking", 8, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_up",
                    new Animation("Animations\\Ogre-walking", 8, 8, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upright",
                    new Animation("Animations\\Ogre-walking", 8, 16, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upleft",
                    new Animation("Animations\\Ogre-walking", 8, 24, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_down",
                    new Animation("Animations\\Ogre-walking", 8, 32, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downright",
                    new Animation("Animations\\Ogre-walking", 8, 40, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downleft",
                    new Animation("Animations\\Ogre-walking", 8, 48, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_left",
                    new Animation("Animations\\Ogre-walking", 8, 56, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_down",
                    new Animation("Animations\\Ogre-stopped", 1, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downleft",
                    new Animation("Animations\\Ogre-stopped", 1, 1, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_left",
                    new Animation("Animations\\Ogre-stopped", 1, 2, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upleft",
                    new Animation("Animations\\Ogre-stopped", 1, 3, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_up",
                    new Animation("Animations\\Ogre-stopped", 1, 4, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upright",
                    new Animation("Animations\\Ogre-stopped", 1, 5, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_right",
                    new Animation("Animations\\Ogre-stopped", 1, 6, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downright",
                    new Animation("Animations\\Ogre-stopped", 1, 7, Animation.AnimationTypeEnum.Looping)
                },

                // ReSharper disable once InconsistentNaming
                //dying_<direction> animations flow from right to left directional order
                { "dying_right", new Animation("Animations\\Ogre-dying", 11, 0, Animation.AnimationTypeEnum.OneShot) },
                { "dying_up", new Animation("Animations\\Ogre-dying", 11, 11, Animation.AnimationTypeEnum.OneShot) },
                {
                    "dying_upright",
                    new Animation("Animations\\Ogre-dying", 11, 22, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_upleft",
                    new Animation("Animations\\Ogre-dying", 11, 33, Animation.AnimationTypeEnum.OneShot)
                },
                { "dying_down", new Animation("Animations\\Ogre-dying", 11, 44, Animation.AnimationTypeEnum.OneShot) },
                {
                    "dying_downright",
                    new Animation("Animations\\Ogre-dying", 11, 55, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downleft",
                    new Animation("Animations\\Ogre-dying", 11, 66, Animation.AnimationTypeEnum.OneShot)
                },
                { "dying_left", new Animation("Animations\\Ogre-dying", 11, 77, Animation.AnimationTypeEnum.OneShot) }
            };
        }

        // Copies the reference, not the contents. An Ogre created before a rebuild goes on using
        // the older table, since only the static field changes.
        CharacterAnimations = OgreAnimations;
        // Every new Ogre starts on "stand_down", so the table must contain that key or this
        // indexer throws.
        CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
        // Attack frame 9 is the same value each character class in this document sets.
        CharacterAttackFrame = 9;
        // The chained assignment sets both fields to 800, so the Ogre starts at its maximum.
        HitPoints = MaxHitPoints = 800;
    }
}
