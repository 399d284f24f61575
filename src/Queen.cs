/*
 * Builds a name-to-Animation table for the Queen character and shares it among Queen instances
 * through a static field. The constructor rebuilds the table only if it is null or the
 * "attack_right" texture has been disposed. It then points the instance at the table, starts it on
 * "stand_down" and sets its attack frame and hit points. Attack, walk, stand and dying entries
 * cover eight directions each, 32 keys from four content paths.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace PlainSight;
public class Queen : Character
{
    /// <summary>
    /// One table reused by every Queen. It stays null before the first construction and is replaced
    /// wholesale when the probe entry's texture is disposed. Keys are action-direction names such
    /// as "attack_upright", and lookups must match them exactly.
    /// </summary>
    public static Dictionary<string, Animation> QueenAnimations;

    /// <summary>
    /// Makes sure the shared table is present and not disposed before indexing it, then sets this
    /// instance's animation, attack frame and health.
    /// </summary>
    public Queen()
    {
        // Rebuilds when the table is missing or the texture behind "attack_right" reports
        // IsDisposed. Only that entry is probed. Dropping or renaming the key would make this
        // lookup throw KeyNotFoundException once the table exists.
        if (!(QueenAnimations != null && !QueenAnimations["attack_right"].AnimationTexture.IsDisposed))
        {
            // Attack and walk entries both pass 12 as the second argument and step the third by 12
            // in the order right, up, upright, upleft, down, downright, downleft, left.
            // attack_left and walk_left are both 7 × 12 = 84. Dying follows the same order in
            // steps of 13, ending at dying_left = 91. Standing passes 1 with indices 0 to 7
            // ordered down, downleft, left, upleft, up, upright, right, downright. Attack and
            // dying are OneShot, and walk and stand are Looping. A repeated key would make the
            // initializer's Add throw ArgumentException.
            QueenAnimations = new Dictionary<string, Animation>
            {
                {
                    "attack_right",
                    new Animation("Animations\\Queen-attack", 12, 0, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_up",
                    new Animation("Animations\\Queen-attack", 12, 12, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upright",
                    new Animation("Animations\\Queen-attack", 12, 24, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_upleft",
                    new Animation("Animations\\Queen-attack", 12, 36, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_down",
                    new Animation("Animations\\Queen-attack", 12, 48, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downright",
                    new Animation("Animations\\Queen-attack", 12, 60, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_downleft",
                    new Animation("Animations\\Queen-attack", 12, 72, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "attack_left",
                    new Animation("Animations\\Queen-attack", 12, 84, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "walk_right",
                    new Animation("Animations\\Queen-walking", 12, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_up",
                    new Animation("Animations\\Queen-walking", 12, 12, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upright",
                    new Animation("Animations\\Queen-walking", 12, 24, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upleft",
                    new Animation("Animations\\Queen-walking", 12, 36, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_down",
                    new Animation("Animations\\Queen-walking", 12, 48, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downright",
                    new Animation("Animations\\Queen-walking", 12, 60, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downleft",
                    new Animation("Animations\\Queen-walking", 12, 72, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_left",
                    new Animation("Animations\\Queen-walking", 12, 84, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_down",
                    new Animation("Animations\\Queen-stopped", 1, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downleft",
                    new Animation("Animations\\Queen-stopped", 1, 1, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_left",
                    new Animation("Animations\\Queen-stopped", 1, 2, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upleft",
                    new Animation("Animations\\Queen-stopped", 1, 3, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_up",
                    new Animation("Animations\\Queen-stopped", 1, 4, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upright",
                    new Animation("Animations\\Queen-stopped", 1, 5, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_right",
                    new Animation("Animations\\Queen-stopped", 1, 6, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downright",
                    new Animation("Animations\\Queen-stopped", 1, 7, Animation.AnimationTypeEnum.Looping)
                },

                // ReSharper disable once InconsistentNaming
                //dying_<direction> animations flow from right to left directional order
                { "dying_right", new Animation("Animations\\Queen-dying", 13, 0, Animation.AnimationTypeEnum.OneShot) },
                {
                    "dying_up", new Animation("Animations\\Queen-dying", 13, 13, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_upright",
                    new Animation("Animations\\Queen-dying", 13, 26, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_upleft",
                    new Animation("Animations\\Queen-dying", 13, 39, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_down", new Animation("Animations\\Queen-dying", 13, 52, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downright",
                    new Animation("Animations\\Queen-dying", 13, 65, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downleft",
                    new Animation("Animations\\Queen-dying", 13, 78, Animation.AnimationTypeEnum.OneShot)
                },
                { "dying_left", new Animation("Animations\\Queen-dying", 13, 91, Animation.AnimationTypeEnum.OneShot) }
            };
        }

        // Passes the shared reference, not a copy. Queens made before a rebuild continue to use
        // the earlier table, because only the static field is reassigned.
        CharacterAnimations = QueenAnimations;
        // A new Queen begins on "stand_down", which must exist in the table, or the indexer
        // throws.
        CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
        // Attack frame 9 matches the value set by every character class in this document.
        CharacterAttackFrame = 9;
        // The chained assignment sets both fields to 1000, so the Queen starts at full health.
        HitPoints = MaxHitPoints = 1000;
    }
}
