using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlainSight
{
    // Stands in for "any crowd member" (team PC) on the team selection screens.
    public class Everyone : Character
    {
        public static Dictionary<string, Animation> EveryoneAnimations;
        public Everyone()
        {
            // Checking one entry is enough because all eight load the same sheet, so a disposed
            // texture there means the whole table must be rebuilt.
            if (EveryoneAnimations == null || EveryoneAnimations["stand_down"].AnimationTexture.IsDisposed)
            {
                EveryoneAnimations = new Dictionary<string, Animation>();
                // The last number runs 0 to 7 clockwise from down: 0 down, 1 downleft, 2 left, 3
                // upleft, 4 up, 5 upright, 6 right, 7 downright.
                EveryoneAnimations.Add("stand_right", new Animation("Animations\\Everyone-stopped", 1, 6, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_left", new Animation("Animations\\Everyone-stopped", 1, 2, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_up", new Animation("Animations\\Everyone-stopped", 1, 4, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_down", new Animation("Animations\\Everyone-stopped", 1, 0, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_upright", new Animation("Animations\\Everyone-stopped", 1, 5, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_upleft", new Animation("Animations\\Everyone-stopped", 1, 3, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_downright", new Animation("Animations\\Everyone-stopped", 1, 7, Animation.AnimationTypeEnum.Looping));
                EveryoneAnimations.Add("stand_downleft", new Animation("Animations\\Everyone-stopped", 1, 1, Animation.AnimationTypeEnum.Looping));
            }

            CharacterAnimations = EveryoneAnimations;
            // Character starts with FacingAngle PiOver2, which AnimationKey maps to "stand_down",
            // so Update adopts this instance as that key's animation and does not replace it.
            CurrentAnimation = new AnimationInstance(CharacterAnimations["stand_down"], 0, 10f);
        }
    }
}
