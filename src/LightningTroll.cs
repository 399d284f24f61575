/*
 * Builds a name-to-Animation table for the LightningTroll character and shares it across instances
 * through a static field. On construction, the table is rebuilt only if it is null or the texture
 * of "attack_right" has been disposed. The instance then takes the table as its
 * CharacterAnimations, starts on "stand_down" and receives its attack frame and hit points. There
 * are attack, walk, stand and dying entries for eight directions each, 32 keys in all, from four
 * content paths that share one naming pattern.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace PlainSight;
public class LightningTroll : Character
{
    /// <summary>
    /// One Dictionary shared by all LightningTroll instances. It is null until the first
    /// construction and is replaced wholesale when the probed texture is disposed. Keys are action
    /// plus direction, such as "dying_upright", and callers must use these exact strings.
    /// </summary>
    public static Dictionary<string, Animation> LightningTrollAnimations;

    /// <summary>
    /// Ensures the shared table exists and is usable before reading from it. The assignments that
    /// follow depend on that order, because they index into the table.
    /// </summary>
    public LightningTroll()
    {
        // Rebuilds when the field is null or the "attack_right" texture reports IsDisposed. The
        // other entries are not inspected, so they are assumed usable whenever this one is.
        // Removing or renaming "attack_right" would make this check throw KeyNotFoundException as
        // soon as a table exists.
        if (!(LightningTrollAnimations != null && !LightningTrollAnimations["attack_right"].AnimationTexture.IsDisposed)
           )
        {
            // Attack entries use a second argument of 13 and third arguments that step by 13 in
            // the direction order right, up, upright, upleft, down, downright, downleft, left.
            // attack_downleft, the seventh in that order, gets 6 × 13 = 78. Walking keeps the same
            // order with steps of 8, ending at walk_left = 56. Standing passes 1 and indices 0 to
            // 7 ordered down, downleft, left, upleft, up, upright, right, downright. Dying steps
            // by 17, ending at dying_left = 7 × 17 = 119. Each key may appear once; the
            // initializer's Add throws ArgumentException on a duplicate.
            LightningTrollAnimations = new Dictionary<string, Animation>
            {
                {
                    "attack_right",
                    new Animation("Animations\\LightningTroll-attack", 13, 0, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_left",
                    new Animation("Animations\\LightningTroll-attack", 13, 91, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_up",
                    new Animation("Animations\\LightningTroll-attack", 13, 13, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_down",
                    new Animation("Animations\\LightningTroll-attack", 13, 52, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upright",
                    new Animation("Animations\\LightningTroll-attack", 13, 26, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upleft",
                    new Animation("Animations\\LightningTroll-attack", 13, 39, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downright",
                    new Animation("Animations\\LightningTroll-attack", 13, 65, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downleft",
                    new Animation("Animations\\LightningTroll-attack", 13, 78, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "walk_right",
                    new Animation("Animations\\LightningTroll-walking", 8, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_up",
                    new Animation("Animations\\LightningTroll-walking", 8, 8, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upright",
                    new Animation("Animations\\LightningTroll-walking", 8, 16, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upleft",
                    new Animation("Animations\\LightningTroll-walking", 8, 24, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_down",
                    new Animation("Animations\\LightningTroll-walking", 8, 32, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downright",
                    new Animation("Animations\\LightningTroll-walking", 8, 40, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downleft",
                    new Animation("Animations\\LightningTroll-walking", 8, 48, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_left",
                    new Animation("Animations\\LightningTroll-walking", 8, 56, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_right",
                    new Animation("Animations\\LightningTroll-stopped", 1, 6, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_left",
                    new Animation("Animations\\LightningTroll-stopped", 1, 2, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_up",
                    new Animation("Animations\\LightningTroll-stopped", 1, 4, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_down",
                    new Animation("Animations\\LightningTroll-stopped", 1, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upright",
                    new Animation("Animations\\LightningTroll-stopped", 1, 5, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upleft",
                    new Animation("Animations\\LightningTroll-stopped", 1, 3, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downright",
                    new Animation("Animations\\LightningTroll-stopped", 1, 7, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downleft",
                    new Animation("Animations\\LightningTroll-stopped", 1, 1, Animation.AnimationTypeEnum.Looping)
                },

                // ReSharper disable once InconsistentNaming
                //dying_<direction> animations flow from right to left directional order
                {
                    "dying_right",
                    new Animation("Animations\\LightningTroll-dying", 17, 0, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_up",
                    new Animation("Animations\\LightningTroll-dying", 17, 17, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_upright",
                    new Animation("Animations\\LightningTroll-dying", 17, 34, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_upleft",
                    new Animation("Animations\\LightningTroll-dying", 17, 51, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_down",
                    new Animation("Animations\\LightningTroll-dying", 17, 68, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downright",
                    new Animation("Animations\\LightningTroll-dying", 17, 85, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downleft",
                    new Animation("Animations\\LightningTroll-dying", 17, 102, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_left",
                    new Animation("Animations\\LightningTroll-dying", 17, 119, Animation.AnimationTypeEnum.OneShot)
                }
            };
        }

        // Hands over the shared reference rather than a copy. A rebuild later replaces only the
        // static field, so earlier instances keep the table they were given.
        CharacterAnimations = LightningTrollAnimations;
        // A new LightningTroll opens on "stand_down", and this indexer throws if that key is
        // absent from the table.
        CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
        // The attack frame is 9, the value every character class in this document assigns.
        CharacterAttackFrame = 9;
        // The chained assignment sets both fields to 1000, so the troll starts at full health.
        HitPoints = MaxHitPoints = 1000;
    }
}
