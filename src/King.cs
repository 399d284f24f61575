/*
 * Builds a name-to-Animation table for the King character and gives each King the same table. The
 * constructor keeps the table in a static field and rebuilds it only when the field is null or its
 * probed texture has been disposed. It then hands that reference to the inherited Character
 * members, starts the King on the "stand_down" entry and sets its hit points. The table holds
 * eight walk, eight stand and eight dying entries, one per direction name, drawn from three
 * content paths.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable InconsistentNaming

namespace PlainSight;
//create dictionary which will contain the animations with key value format
public class King : Character
{
    /// <summary>
    /// Shared by all King instances. It stays null until the first King is constructed and is
    /// replaced as a whole when its "walk_right" texture is found disposed. Keys are
    /// direction-suffixed names such as "walk_upleft" or "dying_down", so lookups elsewhere must
    /// use exactly these strings.
    /// </summary>
    public static Dictionary<string, Animation> KingAnimations;

    /// <summary>
    /// Reuses the shared table when it is still usable, otherwise builds a fresh one, and then
    /// configures this instance from it.
    /// </summary>
    public King()
    {
        // Rebuilds when the table does not exist yet or when the texture behind "walk_right"
        // reports IsDisposed. Only that one entry is probed, so the other entries are treated as
        // valid whenever it is. "walk_right" must remain a key, because the Dictionary indexer
        // throws KeyNotFoundException on a missing key.
        if (!(KingAnimations != null && !KingAnimations["walk_right"].AnimationTexture.IsDisposed))
        {
            // Walking entries share one path and step their third argument by the second
            // argument's value, 9: walk_right starts at 0, walk_up at 9, and so on up to walk_left
            // at 63 = 7 × 9. Standing entries pass 1 as the second argument and 0 to 7 as the
            // third, in the order down, downleft, left, upleft, up, upright, right, downright,
            // which differs from the walking order. Dying entries are OneShot, while walk and
            // stand entries are Looping. A collection initializer calls Add, so listing a key
            // twice throws ArgumentException here.
            KingAnimations = new Dictionary<string, Animation>
            {
                {
                    "walk_right",
                    new Animation("Animations\\King-walking", 9, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_up",
                    new Animation("Animations\\King-walking", 9, 9, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upright",
                    new Animation("Animations\\King-walking", 9, 18, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_upleft",
                    new Animation("Animations\\King-walking", 9, 27, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_down",
                    new Animation("Animations\\King-walking", 9, 36, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downright",
                    new Animation("Animations\\King-walking", 9, 45, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_downleft",
                    new Animation("Animations\\King-walking", 9, 54, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "walk_left",
                    new Animation("Animations\\King-walking", 9, 63, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_down",
                    new Animation("Animations\\King-stopped", 1, 0, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downleft",
                    new Animation("Animations\\King-stopped", 1, 1, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_left",
                    new Animation("Animations\\King-stopped", 1, 2, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upleft",
                    new Animation("Animations\\King-stopped", 1, 3, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_up",
                    new Animation("Animations\\King-stopped", 1, 4, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_upright",
                    new Animation("Animations\\King-stopped", 1, 5, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_right",
                    new Animation("Animations\\King-stopped", 1, 6, Animation.AnimationTypeEnum.Looping)
                },
                {
                    "stand_downright",
                    new Animation("Animations\\King-stopped", 1, 7, Animation.AnimationTypeEnum.Looping)
                },

                // ReSharper disable once InconsistentNaming
                // dying_<direction> animations flow from right to left directional order
                { "dying_right", new Animation("Animations\\King-dying", 9, 0, Animation.AnimationTypeEnum.OneShot) },
                { "dying_up", new Animation("Animations\\King-dying", 9, 9, Animation.AnimationTypeEnum.OneShot) },
                { "dying_upright", new Animation("Animations\\King-dying", 9, 9, Animation.AnimationTypeEnum.OneShot) },
                { "dying_upleft", new Animation("Animations\\King-dying", 9, 27, Animation.AnimationTypeEnum.OneShot) },
                { "dying_down", new Animation("Animations\\King-dying", 9, 18, Animation.AnimationTypeEnum.OneShot) },
                {
                    "dying_downright",
                    new Animation("Animations\\King-dying", 9, 0, Animation.AnimationTypeEnum.OneShot)
                },
                {
                    "dying_downleft",
                    new Animation("Animations\\King-dying", 9, 18, Animation.AnimationTypeEnum.OneShot)
                },
                { "dying_left", new Animation("Animations\\King-dying", 9, 27, Animation.AnimationTypeEnum.OneShot) }
            };
        }

        // Assigns the shared reference, not a copy, so each King built while this table stands
        // reads the same Dictionary. A King built before a rebuild keeps the older table, because
        // only the static field is replaced.
        CharacterAnimations = KingAnimations;
        // Each new King starts on "stand_down", so that key must exist in the table or the indexer
        // throws.
        CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
        CharacterAttackFrame = 9;
        // The chained assignment gives both fields 1000, so a new King starts at full health.
        HitPoints = MaxHitPoints = 1000;
    }
}
